/*
 * Serializable holder for one dialogue's lines, each edited as a multi-line text area.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class GhostMessages
{
    [TextArea]
    public List<string> messageList = new List<string>();
}
