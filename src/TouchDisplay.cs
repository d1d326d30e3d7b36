/*
 * Swaps the sprite shown on one of the A, B, X or Y button blocks listed in the Inspector.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TouchDisplay : MonoBehaviour
{
    [Serializable]
    public struct TouchBlock
    {
        public Touch touch;
        public Image block;
    }
    public enum Touch
    {
        A,B,X,Y
    }

    [SerializeField] private List<TouchBlock> TouchBlocks = new List<TouchBlock>();

    public void DefineTouch(Touch touchToEdit, Sprite spriteToRender)
    {
        // If no entry matches, Find returns a default TouchBlock whose Image is null.
        TouchBlocks.Find(x => x.touch == touchToEdit).block.sprite = spriteToRender;
    }
}
