/*
 * Builds one card sheet per part type from the server's carparts content, exports it to JSON
 * inside a scratch folder, and reads each export back. The read-back is checked against the
 * server's own entries by id, part type, rarity and per-level power.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

// The game's card data against the REST server stand-in's content.
public partial class GameDataTests
{
    /// <summary>
    /// The part sheets, exported as the server's content: each sheet's part type and each card's
    /// rarity come out as the numbers the server sends.
    /// </summary>
    [Fact]
    public void ExportedCarPartSheetsGiveTheServersPartTypesAndRarities()
    {
        EngineHost.Reset();
        var content = new GameServer.RestServer().Content;
        var carparts = content["carparts"].Cast<JObject>().ToList();
        var sheets = new[] { "FrontWing", "RearWing", "Brakes", "Engines", "Suspension", "Gearbox" };
        var files = new[] { "Front Wing", "Rear Wing", "Brakes", "Engine", "Suspension", "Gearbox" };

        var folder = Path.Combine(Path.GetTempPath(), "gamedata-" + Guid.NewGuid());
        Directory.CreateDirectory(folder);
        var previous = Directory.GetCurrentDirectory();
        // The export is read back by a relative path, so switching to the new temp folder keeps
        // the JSON there; finally restores the directory before deleting the folder.
        Directory.SetCurrentDirectory(folder);
        try
        {
            // The loop index doubles as the server's carPartType, so sheets and files must keep
            // the same order. For example, index 3 takes the parts whose carPartType is 3, names
            // the sheet Engines and reads Engine.json.
            for (int type = 0; type < sheets.Length; type++)
            {
                // The sheet rows: one per level of each of the server's parts of this type.
                var parts = carparts.Where(p => (int)p["carPartType"] == type).ToList();
                var sheet = ScriptableObject.CreateInstance<CarComponentList>();
                sheet.WorksheetName = sheets[type];
                // Each server part becomes one row per entry in its carPartStatsPerLevel, with
                // Level counting from 1. A part with three levels gives rows 1, 2 and 3, all
                // sharing its id.
                sheet.dataArray = parts.SelectMany(p => p["carPartStatsPerLevel"].Select((level, i) => new CarComponent
                {
                    Guid = (string)p["id"],
                    Name = (string)p["name"],
                    Level = i + 1,
                    RARITY = (Rarity)(int)p["rarity"],
                    Power = (int)level["power"],
                    CardsToUpgrade = (int)level["cardsToUpgrade"]
                })).ToArray();

                sheet.Export();

                var exported = JArray.Parse(File.ReadAllText($"JSON/CarComponentList/{files[type]}.json"));
                // The sheet had a row per level, yet one card per server part is expected, so the
                // export must fold each part's levels back into a single card.
                Assert.Equal(parts.Count, exported.Count);
                foreach (var part in parts)
                {
                    var card = exported.Single(c => (string)c["id"] == (string)part["id"]);
                    Assert.Equal((int)part["carPartType"], (int)card["carPartType"]);
                    Assert.Equal((int)part["rarity"], (int)card["rarity"]);
                    Assert.Equal(part["carPartStatsPerLevel"].Select(l => (int)l["power"]),
                        card["carPartStatsPerLevel"].Select(l => (int)l["power"]));
                }
            }
        }
        finally
        {
            Directory.SetCurrentDirectory(previous);
            Directory.Delete(folder, true);
        }
    }
}
