/*
 * Collects a room password; once the label holds at least six characters, it connects to Photon
 * with that text and closes itself. The input field is focused on enable.
 */
using UnityEngine;

public class MultiplayerPasswordUI : MonoBehaviour {

    [SerializeField]
    private UILabel passwordLabel;
    [SerializeField]
    private UIInput passwordInputField;

    private int numOfDigits = 6;

    void OnEnable()
    {
        passwordInputField.isSelected = true;
    }

    public void SetPassword()
    {
        if (passwordLabel.text.Length < numOfDigits)
            return;

        string password = passwordLabel.text;
        MultiplayerManager.Instance.ConnectToPhoton(password);
        gameObject.SetActive(false);
    }
}
