/*
 * Subclass of ListItem that adds no fields or behaviour of its own.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class FileListItem : ListItem
{
    
}
