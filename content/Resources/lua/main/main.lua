-- The game: the first addon of the module list. It opens the glue screen.
print("game started")
Privedex.LoadScene("GlueScene", true)
