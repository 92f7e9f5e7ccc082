-- The game: the first addon of the module list.
print("game started")
