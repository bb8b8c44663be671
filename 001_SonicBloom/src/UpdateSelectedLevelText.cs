using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class UpdateSelectedLevelText : MonoBehaviour
{
    private TextMeshProUGUI t;
    public Slider parent;
	public string[] LevelNames;

    // Start is called before the first frame update
    void Start()
    {
        t = GetComponent<TextMeshProUGUI>();
        ChangeStocktext(parent.value);
    }

    /// <summary>
    /// newAmt must lie within 0 to LevelNames.Length - 1. LevelNames must be set before the t
    /// check. Arrows disappear at either end.
    /// </summary>
    public void ChangeStocktext(float newAmt)
    {
		string leftArr = newAmt > 0 ? "< " : "  ";
		string rightArr = newAmt < LevelNames.Length - 1 ? " >" : "  ";
        if (t != null)
        {
            t.text = "Level: " + leftArr + LevelNames[(int)newAmt] + rightArr;
        }
    }
    // Update is called once per frame
    void Update()
    {
        
    }
}
