// Does BepInEx's part in the game: loads the plug-ins through the chainloader, runs four seconds
// of frames at 60 a second and unloads them, as quitting the game does.
using BepInEx.Bootstrap;
using UnityEngine;

Chainloader.Start("ItemRoulette", "RiskOfOptions", "ItemQualities", "ItemRoulettePatcher");
for (int frame = 0; frame < 240; frame++)
{
    PlayerLoop.RunFrame(1f / 60f);
}

Object.Destroy(Chainloader.ManagerObject);
