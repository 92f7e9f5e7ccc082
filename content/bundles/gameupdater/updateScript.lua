-- The update script: nothing to download in this build, so it starts the game.
m6aux.SetVerInfo(m6aux.appVer .. " / " .. m6aux.currentVer)
m6aux.FireProgress(m6aux.GetLocaleText("update_done") or "", 1)

function onDownloadFinished(hasError, errstr)
    return 0
end
