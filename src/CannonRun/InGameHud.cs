/*
 * Keeps the run's HUD. Every heart change re-reads the saved hearts count from the game's player
 * rather than counting itself. AddStar lights the stars one by one in array order, and StartLevel
 * or RemoveStars hides them all and sets the count back to zero.
 */
using UnityEngine;
using TMPro;

namespace CannonRun
{
    /// <summary>
    /// The run's HUD: the hearts count from the saved data and the multiplier's three stars.
    /// </summary>
    public class InGameHud : MonoBehaviour
    {
        public TextMeshProUGUI HeartsText;
        public GameObject[] Stars;

        private int m_numStars;

        public void StartLevel()
        {
            UpdateHearts();
            RemoveStars();
        }

        public void AddHeart()
        {
            UpdateHearts();
        }

        public void RemoveHeart()
        {
            UpdateHearts();
        }

        public void AddStar()
        {
            // Stars[count] is lit before the count goes up, so at most as many stars as the array
            // holds can be added between RemoveStars calls.
            Stars[m_numStars].SetActive(true);
            m_numStars++;
        }

        public void RemoveStars()
        {
            m_numStars = 0;
            foreach (GameObject star in Stars)
                star.SetActive(false);
        }

        private void UpdateHearts()
        {
            HeartsText.text = Singleton<Game>.Instance.Player.PersistentData.Hearts.ToString();
        }
    }
}
