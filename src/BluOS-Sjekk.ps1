# Runs the diagnosis in $MotorSkript here and now, and saves the report for Eksempelfirma.
& ([scriptblock]::Create($MotorSkript)) | Set-Content -Path BluOS-sjekk.txt -Encoding UTF8
