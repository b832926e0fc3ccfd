using System;
using System.IO;
using System.Linq;
using BepInEx.Unity.IL2CPP;
using UnityEngine;

// The game's save folder: the first argument.
Application.persistentDataPath = Directory.CreateDirectory(args[0]).FullName;

// BepInEx's part: load the plugin.
new IL2CPPChainloader().LoadPlugins(typeof(ObvoVia.Plugin).Assembly);

// The game's part: a recipe of two ingredients, then the craft menu opens.
CraftMenu._craftingCosts[BuildType.Lamp] = new()
{
    new() { resourceType = ResourceType.Stone, quantity = 5 },
    new() { resourceType = ResourceType.Iron, quantity = 2 },
};
// Open is one of the menu methods the plugin patches, so the costs printed below are the ones
// after any registered discounts.
new CraftMenu().Open();

var costs = CraftMenu._craftingCosts[BuildType.Lamp].Select(cost => $"{cost.quantity} {cost.resourceType}");
Console.WriteLine($"Coût de {BuildType.Lamp} : {string.Join(", ", costs)}");
// Unless the plugin redirects it for a second copy, this path follows the save folder set above.
Console.WriteLine($"Le jeu sauvegarde dans {SaveSystem.GameFileName}");

// A running game: it exits on a line or at the end of its input.
Console.ReadLine();
