/*
 * Shows a shop countdown as a draining ring plus text, or MaxText once the countdown reaches zero;
 * both are set by TimerUpdate from CurrentTime and RequiredTime.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShopTimerMaterial : MonoBehaviour {

    private Image image;
    public Image ringImage;
    public Text textTime;
    public Color MainColor;
    public float RequiredTime;
    public float CurrentTime;

    public bool IsHackFakeTimer;
    public bool IsFull;

    public string MaxText = "READY";

    void Start () {}

    public void TimerUpdate()
    {
        // In this mode, the ring and countdown are skipped and only the text changes, showing
        // MaxText when IsFull is true and "REFILL" otherwise.
        if (IsHackFakeTimer)
        {
            if (IsFull)
                textTime.text = MaxText;
            else
                textTime.text = "REFILL";
            return;
        }
        // Shows the elapsed share, for example RequiredTime 360 and CurrentTime 90 give 0.75.
        ringImage.fillAmount = (RequiredTime - CurrentTime) / RequiredTime;
        if (0 < CurrentTime)
        {
            textTime.text = GetFloatAsTime(CurrentTime);
        }
        else
        {
            textTime.text = MaxText;
        }
    }

    /// <summary>
    /// Returns f as a string (Dd Hh Mm Ss)
    /// </summary>
    private string GetFloatAsTime(float f)
    {
        int seconds = (int)f % 60;
        // Get Minutes
        int minutes = (int)(f / 60) % 60;
        // Get Hours
        int hours = (int)(f / (3600)) % 24;
        // Example: 90061 seconds gives "1d 1h 1m 1s", and 45 seconds gives "0m 45s". Hours appear
        // when days are shown, even at 0; minutes always appear.
        int days = (int)(f / (86400));

        string s = string.Empty;
        if (0 < days)
            s += days + "d ";

        if (0 < hours || 0 < days)
            s += hours + "h ";
        s += minutes + "m ";
        return s + seconds + "s";
    }
}
