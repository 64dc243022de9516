using TMPro;
using UnityEngine;

//Staat op elk geplaatst gebouw (tag "PlacedObject"): koppelt het gebouw aan zijn inventarisslot via het ID
public class ObjectStats : MonoBehaviour
{
    public int ID;
    public TMP_Text Label;      //Naamlabel; de parent is de label-container onder "ObjectCanvas"

    void Awake()
    {
        //Het naamlabel staat in de label-container onder "ObjectCanvas"
        if (Label == null) Label = GetComponentInChildren<TMP_Text>(true);
    }

    void Start()
    {
        //Een gebouw dat bij het laden is herbouwd heeft zijn opgeslagen ID al gekregen
        if (ID == 0)
        {
            ID = GameObject.FindWithTag("DataManager").GetComponent<UpdateObjectData>().GetNextObjectId();
        }
        PlacedObjectRegistry.Instance.Register(this);
    }

    void OnDestroy()
    {
        if (PlacedObjectRegistry.Instance != null) PlacedObjectRegistry.Instance.Unregister(this);
    }

    //Een klik op het gebouw selecteert het en opent het objectpaneel
    void OnMouseDown()
    {
        UI_ShowObjectInfo objectInfo = GameObject.FindWithTag("ObjectPanel").GetComponent<UI_ShowObjectInfo>();
        objectInfo.ShowInfo(ID);
        objectInfo.OpenPanel();
    }

    public void ShowObjectName(string objectName)
    {
        Label.text = objectName;
        if (!string.IsNullOrEmpty(objectName)) Label.transform.parent.gameObject.SetActive(true);
    }
}
