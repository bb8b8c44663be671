/*
 * Drives one player's stock (remaining-lives) badge. Colors come from CRBootstrap.Settings and are
 * recomputed on the first frame after each enable. The badge UI is built lazily, on the first
 * frame that both the StockContainer object and the settings exist. A hidden RectTransform
 * placeholder sits inside the container for layout, while the badge, parented outside it, eases
 * toward the placeholder's position and takes its scale from the placeholder's size. A change in
 * the shown count shakes the badge and plays its particles, and leaving play shrinks it away.
 */
using System.Linq;
using Unity.Entities;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

[System.Serializable]
public class LocalPlayerDataComponent : MonoBehaviour
{
    /// <summary>
    /// Entity whose RecentlyJoined component makes the player label pulse; Exists is checked first,
    /// so a missing avatar is allowed.
    /// </summary>
    public Entity Avatar;
    public bool ShouldRemove;
    public int ControllerId;
    public Color Color;
    public Color OutlineColor;
    public float RespawnTTL;
    public bool isPlaying;
    public bool hasBegunRespawn;
    public int remainingLives;
    /// <summary>
    /// Count last written to the text; any mismatch with the expected count triggers a refresh, a
    /// shake and a particle burst.
    /// </summary>
    int lastRemainingLives;
    public PlayableCharacters PlayerCharacter;
    /// <summary>
    /// Starts true and is set again on every enable, so colors and remainingLives are recomputed on
    /// the next frame that settings are available.
    /// </summary>
    private bool hasChanged = true;

    /// <summary>
    /// Seconds of shake left; the jitter radius is 20 * shakeTTL, so it fades from 20 to 0 over one
    /// second.
    /// </summary>
    float shakeTTL;
    TextMeshProUGUI tm;
    TextMeshProUGUI playerNameText;
    ParticleSystem ps;
    Image uiSprite;
    Image uiBorder;

    [SerializeField]
    GameObject UiContainer;

    [SerializeField]
    GameObject placeholderGo;

    /// <summary>
    /// Percent size of the "P&lt;n&gt;" label: it pulses between 90 and 110 for a recently joined
    /// avatar, otherwise it eases toward 60.
    /// </summary>
    private float indicatorSize;

    void OnEnable() {
        lastRemainingLives = remainingLives;
        hasChanged = true;
    }

    void Update() {
        var em = World.Active.GetOrCreateManager<EntityManager>();

        if (hasChanged && CRBootstrap.Settings != null)
        {
            // Recomputing colors also refills the stock to playerMaxStock.
            remainingLives = CRBootstrap.Settings.playerMaxStock;
            Color c = Color.clear;
            // Fallback outline used by bots: the palette entry after this id at 80% brightness, so
            // id -1 reads index 0; C# remainder keeps the sign, so ids below -1 give a negative
            // index, which ElementAtOrDefault turns into the default color.
            Color outline_c = CRBootstrap.Settings.PlayerColors.ElementAtOrDefault((ControllerId + 1) % 16) * 0.8f;
            
            if (ControllerId >= 0)
            {
                c = CRBootstrap.Settings.GetPlayerColor(ControllerId);
                // Human players use their stored outline choice if there is one, else black, which
                // later hides the badge border.
                if (CRBootstrap.Settings.OutlineColorChoices.ContainsKey(ControllerId))
                {
                    outline_c = CRBootstrap.Settings.OutlineColorChoices[ControllerId];
                }
                else
                {
                    outline_c = Color.black;
                }
            }
            else
            {
                c = CRBootstrap.Settings.GetBotColor(ControllerId);
            }
                
            // A clear result means no color was assigned, so the existing Color is kept.
            Color = c == Color.clear ? Color : c;
            // Alpha is forced to 1 so a scaled or default outline stays opaque.
            outline_c.a = 1;
            OutlineColor = outline_c;
            hasChanged = false;
        }

        if (UiContainer == null)
        {
            // Until an object with this tag exists, nothing is built and this is retried every
            // frame.
            var canvas = GameObject.FindGameObjectWithTag("StockContainer");
            if (canvas != null && CRBootstrap.Settings != null)
            {
                // Empty slot inside the container's layout; the badge follows this slot rather
                // than sitting in the layout itself.
                placeholderGo = new GameObject();
                var phRect = placeholderGo.AddComponent<RectTransform>();
                placeholderGo.transform.SetParent(canvas.transform);
                var pos = placeholderGo.transform.localPosition;
                pos.z = 0f;
                placeholderGo.transform.localPosition = pos;
                
                // Parented to the container's parent, not the container, so layout does not place
                // it and it can ease toward the placeholder instead.
                UiContainer = GameObject.Instantiate(
                    CRBootstrap.Settings.RemainingLivesPrefab, 
                    Vector3.zero, 
                    Quaternion.identity, 
                    canvas.transform.parent);
                    
                tm = UiContainer.GetComponentInChildren<TextMeshProUGUI>();
                var imgs = UiContainer.GetComponentsInChildren<Image>();
                // Relies on the prefab listing the fill image before the border image.
                uiSprite = imgs[0];
                uiBorder = imgs[1];
                ps = UiContainer.GetComponentInChildren<ParticleSystem>();
                remainingLives = CRBootstrap.Settings.playerMaxStock;
                // -10 never matches a real count, so the first frame forces a text refresh.
                lastRemainingLives = -10;
                ps.startColor = Color;

                var tmpCol = Color;
                tmpCol.a = 0.5f;
                uiSprite.color = tmpCol;

                // A black outline means none was chosen, so the border is hidden.
                if (OutlineColor == Color.black)
                {
                    uiBorder.color = Color.clear;
                }
                else
                {
                    tmpCol = OutlineColor;
                    tmpCol.a = 0.5f;
                    uiBorder.color = tmpCol;          
                }

                // Both stay hidden until isPlaying turns on.
                UiContainer.SetActive(false);
                placeholderGo.SetActive(false);
            }

        }
        else
        {
            // Unscaled time keeps the badge moving while paused; each frame closes about 5 * dt of
            // the remaining gap.
            UiContainer.transform.position = Vector3.Lerp(
                UiContainer.transform.position,
                placeholderGo.transform.position,
                Time.unscaledDeltaTime * 5f);

            if (shakeTTL > 0)
            {
                shakeTTL -= Time.unscaledDeltaTime;
                uiSprite.transform.localPosition = Random.insideUnitCircle * 20f * shakeTTL;
                tm.transform.localPosition = Random.insideUnitCircle * 20f * shakeTTL;

                // Snaps the pieces back to center once the timer runs out, so no jitter offset is
                // left behind.
                if (shakeTTL < 0)
                {
                    uiSprite.transform.localPosition = Vector3.zero;
                    tm.transform.localPosition = Vector3.zero;
                }
            }
            else if (isPlaying)
            {
                // Scale follows the placeholder's smaller side: an 80 by 120 slot gives 80 / 100 =
                // 0.8.
                Vector2 sd = ((RectTransform) placeholderGo.transform).sizeDelta;
                UiContainer.transform.localScale = (Vector3.one * Mathf.Min(sd.x, sd.y)) / 100f;
            }
        }

        if (em.Exists(Avatar) && em.HasComponent<RecentlyJoined>(Avatar))
        {
            indicatorSize = Mathf.Sin(Time.time * 60) * 10f + 100;
        }
        else
        {
            indicatorSize = Mathf.Lerp(indicatorSize, 60, Time.unscaledDeltaTime * 5);
        }

        if (tm != null)
        {
            // Before a respawn starts, the count includes the life in use, so 2 remaining shows 3;
            // once hasBegunRespawn is set, it shows 2.
            if (lastRemainingLives != remainingLives + (hasBegunRespawn ? 0 : 1))
            {
                lastRemainingLives = remainingLives + (hasBegunRespawn ? 0 : 1);

                // Only human players (id 0 or more) get a "P<id+1>" label, e.g. id 0 gives P1,
                // sized by indicatorSize.
                var indicatorOverride = ControllerId >= 0 ? $"\n\n<size={((int)indicatorSize)}%>P{ControllerId + 1}" : string.Empty;
                tm.text = string.Empty + (lastRemainingLives) + indicatorOverride;

                if (CRBootstrap.Settings.playerMaxStock > 0){
                    // Fill is lives over max, each floored at 1: 2 of 4 gives 0.5, and 0 lives
                    // still shows 1/4.
                    uiSprite.fillAmount = Mathf.Max((float)lastRemainingLives, 1f) / Mathf.Max((float)CRBootstrap.Settings.playerMaxStock, 1f);
                }
                else
                {
                    uiSprite.fillAmount = 1;
                }

                shakeTTL = 1f;
                ps.Play();

            }

        }

        // While the label size is still moving, the text is rewritten every frame to apply the new
        // size.
        if (indicatorSize != 60 && tm != null)
        {
            var indicatorOverride = ControllerId >= 0 ? $"\n\n<size={((int)indicatorSize)}%>P{ControllerId + 1}" : string.Empty;
            tm.text =string.Empty+ (lastRemainingLives) + indicatorOverride;
        }

        if (isPlaying && !CRBootstrap.Settings.gameOver) {

            if (UiContainer != null && !UiContainer.activeSelf)
            {
                UiContainer.SetActive(true);
                placeholderGo.SetActive(true);
            }
        }
        else if (UiContainer != null && UiContainer.activeSelf)
        {
            placeholderGo.SetActive(false);
            // Shrink-out: the pieces jitter at full radius while the scale eases toward -0.1;
            // aiming below zero lets x reach epsilon in finite time, and the badge is then
            // deactivated.
            uiSprite.transform.localPosition = Random.insideUnitCircle * 20f;
            tm.transform.localPosition = Random.insideUnitCircle * 20f;
            UiContainer.transform.localScale = Vector3.Lerp(
                UiContainer.transform.localScale,
                Vector3.one * -0.1f,
                Time.unscaledDeltaTime);

            if (UiContainer.transform.localScale.x <= Mathf.Epsilon)
            {
                UiContainer.SetActive(false);
            }
        }

        // Whenever the text color differs from Color, the particles and the fill are retinted to
        // Color, the fill at half alpha.
        if (tm != null && uiSprite != null && tm.color != Color){
            ps.startColor = Color;
            var tmpCol = Color;
            tmpCol.a = 0.5f;
            uiSprite.color = tmpCol;
        }
    }

}
