<#
    Stand-in for the engine's scheduled task module: only the function the template builder's
    pick list calls. Windows PowerShell 5.1 syntax.
#>

function Get-CTXOESchTasksTasks {
    <#
        Lists every scheduled task with Name, Path (the full task path), State (int: 1 disabled,
        2 queued, 3 ready, 4 running) and Enabled, read from the Task Scheduler service. Where the
        service cannot be reached, the task definition files (Task Scheduler XML) under
        TaskFolder are read instead, with State 3 or 1 from their Enabled setting.
    #>
    param(
        [string]$TaskFolder = $(if ($env:SystemRoot) { Join-Path $env:SystemRoot 'System32\Tasks' })
    )

    try {
        $service = New-Object -ComObject 'Schedule.Service'
        $service.Connect()
    }
    catch {
        $service = $null
    }

    if ($service) {
        $folders = New-Object System.Collections.Queue
        $folders.Enqueue($service.GetFolder('\'))
        while ($folders.Count -gt 0) {
            $folder = $folders.Dequeue()
            # 1 = TASK_ENUM_HIDDEN: hidden tasks are listed too.
            foreach ($task in $folder.GetTasks(1)) {
                [pscustomobject]@{ Name = $task.Name; Path = $task.Path; State = [int]$task.State; Enabled = $task.Enabled }
            }
            foreach ($subFolder in $folder.GetFolders(0)) {
                $folders.Enqueue($subFolder)
            }
        }
        return
    }

    $root = (Resolve-Path -LiteralPath $TaskFolder).ProviderPath
    foreach ($file in Get-ChildItem -LiteralPath $root -Recurse | Where-Object { -not $_.PSIsContainer }) {
        $definition = [xml](Get-Content -LiteralPath $file.FullName -Raw)
        $enabled = $definition.Task.Settings.Enabled -ne 'false'
        [pscustomobject]@{
            Name    = $file.Name
            Path    = '\' + $file.FullName.Substring($root.Length).TrimStart('\', '/').Replace('/', '\')
            State   = $(if ($enabled) { 3 } else { 1 })
            Enabled = $enabled
        }
    }
}

Export-ModuleMember -Function Get-CTXOESchTasksTasks
