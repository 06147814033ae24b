/*
 * Fills a trivia player's sprite and name labels. Init first shows "Streak: 0", and each
 * UpdateScore call replaces it with "Score: " and the total.
 */
using UnityEngine;
using TMPro;

public class triviaScorePlayerData : MonoBehaviour
{
    public SpriteRenderer spriteRenderer;
    public TextMeshPro nameText;
    public TextMeshPro streakText;
    public GenericLerp genericLerp;

    public void Init(Sprite spr, string newname)
    {
        spriteRenderer.sprite = spr;
        nameText.text = newname;

        streakText.text = "Streak: " + 0;
    }

    public void UpdateScore(int total)
    {
        streakText.text = "Score: " + total;
    }
}
