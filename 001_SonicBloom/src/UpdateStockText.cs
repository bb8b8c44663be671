using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class UpdateStockText : MonoBehaviour
{
    private TextMeshProUGUI t;
    public Slider parent;

    // Start is called before the first frame update
    void Start()
    {
        t = GetComponent<TextMeshProUGUI>();
        // Unlike ChangeStocktext, this writes the float without truncating it.
        t.text = "Stock: " + parent.value;
    }

    public void ChangeStocktext(float newAmt)
    {
        if (t != null)
        {
            t.text = "Stock: " + (int)newAmt;
        }
    }
    // Update is called once per frame
    void Update()
    {
        
    }
}
