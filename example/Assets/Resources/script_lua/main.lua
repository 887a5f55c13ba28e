-- The entry script that ResUpdate starts through Demo's Lua runtime.
print("main.lua started")
