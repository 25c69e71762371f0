<#
    Stand-in for the marketplace and update server: a static file server for the files under
    www/ (marketplace.xml, its templates, update.xml, help.html) on this machine only.
    Usage: powershell -File stubs/server.ps1 [-Port 8080]   (App.config expects port 8080)
#>
param(
    [int]$Port = 8080
)

$root = Join-Path $PSScriptRoot 'www'
$types = @{ '.xml' = 'text/xml; charset=utf-8'; '.html' = 'text/html; charset=utf-8' }

$listener = New-Object System.Net.HttpListener
$listener.Prefixes.Add("http://localhost:$Port/")
$listener.Start()
Write-Host "Serving $root at http://localhost:$Port/ (Ctrl+C stops)"
try {
    while ($listener.IsListening) {
        $pending = $listener.GetContextAsync()
        # Waiting in short steps lets Ctrl+C stop the server.
        while (-not $pending.AsyncWaitHandle.WaitOne(500)) { }
        $context = $pending.GetAwaiter().GetResult()
        $response = $context.Response

        $relative = [Uri]::UnescapeDataString($context.Request.Url.AbsolutePath).TrimStart('/')
        $file = Join-Path $root $relative
        if ($relative -and (Test-Path -LiteralPath $file -PathType Leaf)) {
            $bytes = [IO.File]::ReadAllBytes($file)
            $type = $types[[IO.Path]::GetExtension($file).ToLowerInvariant()]
            $response.ContentType = if ($type) { $type } else { 'application/octet-stream' }
            $response.ContentLength64 = $bytes.Length
            $response.OutputStream.Write($bytes, 0, $bytes.Length)
        }
        else {
            $response.StatusCode = 404
        }
        Write-Host "$($context.Request.HttpMethod) $($context.Request.Url.AbsolutePath) $($response.StatusCode)"
        $response.Close()
    }
}
finally {
    $listener.Stop()
}
