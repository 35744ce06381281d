/*
 * Holds the shared title and description fields that gallery entries fill.
 */
using UnityEngine;
using UnityEngine.UI;
public class GalleryDisplay : MonoBehaviour
{
    public Text Title;
    public TextLanguage Description;

}
