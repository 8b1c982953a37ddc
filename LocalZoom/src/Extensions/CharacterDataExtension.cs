/*
 * Returns one shared CharacterDataExtra for every CharacterData passed in, since the argument is
 * never read.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Runtime.CompilerServices;

namespace LocalZoom.Extensions
{
    public static class CharacterDataExtension
    {
        /// <summary>
        /// Created once; all callers share this instance and its list.
        /// </summary>
        private static readonly CharacterDataExtra _dummy = new CharacterDataExtra();
        public static CharacterDataExtra GetData(CharacterData data)
        {
            return _dummy;
        }
    }
}
