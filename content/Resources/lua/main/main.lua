-- The game: the first addon of the module list. It opens the glue screen, then marks the game started.
print("game started")
Privedex.LoadScene("GlueScene", true)
Privedex.AppLoad_SetStarted()
