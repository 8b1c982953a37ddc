/*
 * Static helper that takes any Unity Component; its body holds no statements, so calls change
 * nothing.
 */
using UnityEngine;

namespace LocalZoom
{
    public static class LocalZoom
    {
        public static void MakeObjectHidden(Component component)
        {
        }
    }
}
