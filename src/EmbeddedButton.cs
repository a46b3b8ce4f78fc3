/*
 * A list button that holds a reference to a second, nested list button.
 */
using UnityEngine.UI;

public class EmbeddedButton : ListButton
{
   public ListButton embeddedButtonElement;
}
