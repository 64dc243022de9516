using Com.garraro.esilience;
using TMPro;
using UnityEngine;

public class UpdatePlayerName : MonoBehaviour
{
    [SerializeField] Launcher_MP launcher;
    // Start is called before the first frame update
    void Start()
    {
        gameObject.GetComponent<TMP_InputField>().onEndEdit.AddListener(SetPlayerName);
    }

    public void SetPlayerName(string name)
    {
        launcher.SetPlayerName(name);
    }
}
