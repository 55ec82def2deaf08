using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a message in the dialog view until its button closes it.
/// </summary>
public class DialogPanel : MonoSingleton<DialogPanel>
{
    public GameObject dialogObj;
    public Text messageText;
    public Button closeBtn;

    void Start()
    {
        closeBtn.onClick.AddListener(OnClickClose);
    }

    public void showDialog(string message)
    {
        print("Dialog: " + message);
        messageText.text = message;
        dialogObj.SetActive(true);
        transform.SetAsLastSibling();
    }

    void OnClickClose()
    {
        dialogObj.SetActive(false);
    }
}
