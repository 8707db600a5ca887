// Gemini's fiber modes are the AppShell's (as in 011's Models/Constants/FiberMode.cs).
global using FiberMode = LANLADOR.AppShell.DAL.DataStorage.FiberMode;
