/*
 * On button click, writes both dropdowns' selected values into the text label, or an error message
 * when the placeholder dropdown has nothing selected.
 */
using TMPro;
using UnityEngine;

public class DropdownSample : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI text;

    [SerializeField]
    private TMP_Dropdown dropdownWithoutPlaceholder;

    [SerializeField]
    private TMP_Dropdown dropdownWithPlaceholder;

    public void OnButtonClick()
    {
        // Only the placeholder dropdown is checked; a value of -1 counts as no selection.
        var result = dropdownWithPlaceholder.value > -1
            ? "Selected values:\n"
              + dropdownWithoutPlaceholder.value.ToString()
              + " - "
              + dropdownWithPlaceholder.value.ToString()
            : "Error: Please make a selection";

        text.text = result;
    }
}
