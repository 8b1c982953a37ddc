// Stand-in for the RoundsWithBots mod: the extra data it keeps per player, with its IsBot flag.
using System.Runtime.CompilerServices;

namespace RoundsWithBots.Extensions
{
    public class CharacterDataAdditionalData
    {
        public bool IsBot { get; set; }
    }

    public static class CharacterDataExtension
    {
        private static readonly ConditionalWeakTable<CharacterData, CharacterDataAdditionalData> Data = new ConditionalWeakTable<CharacterData, CharacterDataAdditionalData>();

        public static CharacterDataAdditionalData GetAdditionalData(this CharacterData characterData)
        {
            return Data.GetOrCreateValue(characterData);
        }
    }
}
