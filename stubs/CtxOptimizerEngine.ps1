<#
    Stand-in for the optimization engine that the template viewer runs (Analyze and Execute).
    It is not the real engine: entries of the PowerShell plugin run their analyze and execute
    scripts for real; entries of every other plugin are reported as not handled by this stand-in.

    For each entry whose execute is 1 it writes a 'history' object (GroupID, EntryName, Result,
    Details; Result 1 = the entry is in the optimized state). It then writes an HTML report into a
    new log folder and a 'logfolder' object with its Location. Windows PowerShell 5.1 syntax.
#>
param(
    [Parameter(Mandatory = $true)]
    [ValidateSet('Analyze', 'Execute')]
    [string]$Mode,

    [Parameter(Mandatory = $true)]
    [string]$Source,

    [switch]$OptimizerUI
)

function Invoke-EntryScript([string]$Code) {
    # The script's output decides the state: true in PowerShell's sense means optimized.
    $output = & ([scriptblock]::Create($Code))
    return [System.Management.Automation.LanguagePrimitives]::IsTrue($output)
}

$template = New-Object System.Xml.XmlDocument
$template.Load((Resolve-Path -LiteralPath $Source).ProviderPath)

$history = New-Object System.Collections.Generic.List[object]
foreach ($group in $template.root.group) {
    foreach ($entry in $group.entry) {
        if ($entry.execute -ne '1') {
            continue
        }

        $result = 0
        $action = $entry.action
        if ($action.plugin -ne 'PowerShell') {
            $details = "Plugin '$($action.plugin)' is not handled by the stand-in engine."
        }
        else {
            try {
                if ($Mode -eq 'Execute' -and $action.executeparams.value) {
                    Invoke-EntryScript $action.executeparams.value | Out-Null
                    $details = 'Executed.'
                    $result = 1
                }
                # The analyze script, where there is one, tells the state after an execute too.
                if ($action.analyzeparams.value) {
                    $result = [int](Invoke-EntryScript $action.analyzeparams.value)
                    $details = if ($result -eq 1) { 'In the optimized state.' } else { 'Not in the optimized state.' }
                }
                elseif ($Mode -eq 'Analyze') {
                    $details = 'The entry has no analyze script.'
                }
            }
            catch {
                $result = 0
                $details = "Failed: $($_.Exception.Message)"
            }
        }

        $record = [pscustomobject]@{
            PSTypeName = 'history'
            GroupID    = $group.id
            EntryName  = $entry.name
            Result     = $result
            Details    = $details
        }
        $history.Add($record)
        Write-Output $record
    }
}

$logFolder = Join-Path ([IO.Path]::GetTempPath()) ('CtxOptimizerLogs\' + (Get-Date -Format 'yyyy-MM-dd_HH-mm-ss-fff'))
New-Item -ItemType Directory -Force -Path $logFolder | Out-Null
$title = "$Mode of $($template.root.metadata.displayname)"
$history | Select-Object GroupID, EntryName, Result, Details |
    ConvertTo-Html -Title $title -PreContent "<h1>$title</h1><p>$(Get-Date)</p>" |
    Set-Content -LiteralPath (Join-Path $logFolder 'Report.html') -Encoding UTF8

if (-not $OptimizerUI) {
    Write-Host "Report: $(Join-Path $logFolder 'Report.html')"
}
Write-Output ([pscustomobject]@{ PSTypeName = 'logfolder'; Location = $logFolder })
