/*
 * Logs every change of a TMP_Dropdown's value with its old and new value, optionally followed by
 * the call stack that caused it. The listener is added in Awake only when a dropdown is found and
 * removed in OnDestroy. A reported value equal to the last one is ignored.
 */
using System.Diagnostics;
using TMPro;
using UnityEngine;

public class DropdownValueTracer : MonoBehaviour
{
    [SerializeField] private TMP_Dropdown dropdown;
    [SerializeField] private bool includeStackTrace = true;

    private int _lastValue;
    private bool _ready;

    private void Awake()
    {
        if (!dropdown)
            dropdown = GetComponent<TMP_Dropdown>();

        if (!dropdown)
        {
            print("No TMP_Dropdown assigned/found.");
            return;
        }

        _lastValue = dropdown.value;
        // Stays false when no dropdown was found, which keeps OnChanged silent.
        _ready = true;

        dropdown.onValueChanged.AddListener(OnChanged);
    }

    private void OnDestroy()
    {
        if (dropdown)
            dropdown.onValueChanged.RemoveListener(OnChanged);
    }

    private void OnChanged(int newValue)
    {
        if (!_ready) return;
        if (newValue == _lastValue) return;

        string msg = $"{gameObject.name}.{dropdown.name} value changed {_lastValue} -> {newValue}";

        if (includeStackTrace)
        {
            // Passing true asks for file and line information in each frame where debug symbols
            // allow it.
            StackTrace st = new StackTrace(true);
            print(msg + "\n" + st);
        }
        else
        {
            print(msg);
        }

        _lastValue = newValue;
    }
}
