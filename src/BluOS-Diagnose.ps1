# Asks the BluOS player that BLUOS_SPILLER names for its status.
$adresse = $env:BLUOS_SPILLER
$status = (Invoke-RestMethod "http://${adresse}:11000/SyncStatus").SyncStatus
"Spiller: $($status.name), modell: $($status.modelName), adresse: $adresse"
