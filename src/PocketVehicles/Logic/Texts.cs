/*
 * Keeps the stored message for each language name and gives the one for the current language.
 * SelfCheck logs every text that string.Format rejects or that has no {0} slot for the name.
 */
using System;
using System.Collections.Generic;

namespace PocketVehicles.Logic;

/// <summary>The automatic stored message in the game's main languages; {0} = the item's name.</summary>
internal static class Texts
{
    private static readonly Dictionary<string, string> _stored = new()
    {
        ["English"] = "{0} put in your backpack.",
        ["French"] = "{0} rangé dans votre sac à dos.",
        ["German"] = "{0} in den Rucksack gelegt.",
        ["Spanish"] = "{0} guardado en la mochila.",
        ["Italian"] = "{0} messo nello zaino.",
        ["Portuguese"] = "{0} guardado na mochila.",
        ["Russian"] = "{0}: в рюкзаке.",
        ["Polish"] = "{0} w plecaku.",
    };

    /// <summary>
    /// A language with no entry, such as "Japanese", gets the English text.
    /// </summary>
    internal static string Stored(string language) => _stored.GetValueOrDefault(language, _stored["English"]);

    /// <summary>Runs before ModLog is started, so it logs through Plugin.Logger.</summary>
    internal static void SelfCheck()
    {
        foreach (var (language, text) in _stored)
        {
            try
            {
                // A placeholder such as {1} throws FormatException with only one argument, so such
                // a text reaches the error, as does one with no {0}.
                string.Format(text, "");
                if (text.Contains("{0}")) continue;
            }
            catch (FormatException) { }
            Plugin.Logger.LogError($"The {language} stored message cannot show the item's name: {text}");
        }
    }
}
