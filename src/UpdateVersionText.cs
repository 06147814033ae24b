/*
 * Shows the application version in a TextMeshPro label on Awake.
 */
using UnityEngine;
using TMPro;

public class UpdateVersionText : MonoBehaviour
{
    public TextMeshPro verstionText;

    private void Awake()
    {
        verstionText.text = "Version: " + Application.version;
        verstionText.fontSize = 6;
    }
}
