<#
    Stand-in for the engine's scheduled task module: only the function the template builder's
    pick list calls. Windows PowerShell 5.1 syntax.
#>

function Get-CTXOESchTasksTasks {
    <#
        Lists every scheduled task with Name, Path (the full task path), State (int: 1 disabled,
        2 queued, 3 ready, 4 running) and Enabled, read from the Task Scheduler service.
    #>
    $service = New-Object -ComObject 'Schedule.Service'
    $service.Connect()

    $folders = New-Object System.Collections.Queue
    $folders.Enqueue($service.GetFolder('\'))
    while ($folders.Count -gt 0) {
        $folder = $folders.Dequeue()
        # 1 = TASK_ENUM_HIDDEN: hidden tasks are listed too.
        foreach ($task in $folder.GetTasks(1)) {
            [pscustomobject]@{
                Name    = $task.Name
                Path    = $task.Path
                State   = [int]$task.State
                Enabled = $task.Enabled
            }
        }
        foreach ($subFolder in $folder.GetFolders(0)) {
            $folders.Enqueue($subFolder)
        }
    }
}

Export-ModuleMember -Function Get-CTXOESchTasksTasks
