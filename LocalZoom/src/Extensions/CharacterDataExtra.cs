/*
 * Holds a list of UI images, which starts empty for each new instance.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace LocalZoom.Extensions
{
    public class CharacterDataExtra
    {
        public List<Image> allWobbleImages = new List<Image>();
    }
}
