using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class UpdateNumberOfPlayersText : MonoBehaviour
{
    private TextMeshProUGUI t;
    public Slider parent;

    // Start is called before the first frame update
    void Start()
    {
        t = GetComponent<TextMeshProUGUI>();
        ChangeStocktext(parent.value);
    }

    /// <summary>
    /// t is null if this runs before Start. The cast truncates, so 2.7 shows 2.
    /// </summary>
    public void ChangeStocktext(float newAmt)
    {
        if (t != null)
        {
            t.text = "Players: " + (int)newAmt;
        }
    }
    // Update is called once per frame
    void Update()
    {
        
    }
}
