/*
 * Shows zero to three star images on a reward notification; the spawner fills coinsText with the
 * coin amount and calls SetStars with the star count.
 */
using UnityEngine;
using UnityEngine.UI;

// For notifications with stars around.
public class StarsNotificationPanel : MonoBehaviour
{
    public Text coinsText;
    [SerializeField]
    private Image firstStarImg;
    [SerializeField]
    private Image secondStarImg;
    [SerializeField]
    private Image thirdStarImg;

    /// <summary>
    /// Values 0, 1 and 2 show that many stars in order. Any other value, including negatives or
    /// numbers above 3, shows all three.
    /// </summary>
    public void SetStars(int stars)
    {
        if (stars == 0)
        {
            firstStarImg.gameObject.SetActive(false);
            secondStarImg.gameObject.SetActive(false);
            thirdStarImg.gameObject.SetActive(false);
        }
        else if (stars == 1)
        {
            firstStarImg.gameObject.SetActive(true);
            secondStarImg.gameObject.SetActive(false);
            thirdStarImg.gameObject.SetActive(false);
        }
        else if (stars == 2)
        {
            firstStarImg.gameObject.SetActive(true);
            secondStarImg.gameObject.SetActive(true);
            thirdStarImg.gameObject.SetActive(false);
        }
        else
        {
            firstStarImg.gameObject.SetActive(true);
            secondStarImg.gameObject.SetActive(true);
            thirdStarImg.gameObject.SetActive(true);
        }
    }
}
