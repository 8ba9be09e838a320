/*
 * Shows the next-match button again each time this panel is enabled.
 */
using UnityEngine;

public class MatchEndPanel : MonoBehaviour {    
    
    [SerializeField] private GameObject nextMatchButton;
    
    private void OnEnable() {
        nextMatchButton.SetActive( true );
    }
}
