// Stand-in for the game's LatencyController (latency calibration panel).
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LatencyController : MonoBehaviour
{
    public List<string> calls = new List<string>();
    public int avg_latency;
    public Slider slider_latency;
    public Text avg_latency_text;
    public Text btn_text;
    public RadioButtonGroup scrolling_mode_radio_buttons;
    public bool btnhovering;

    public void adjustSlider() { if (slider_latency != null) avg_latency = Mathf.RoundToInt(slider_latency.value); }
    public void clickReset() { avg_latency = 0; if (slider_latency != null) slider_latency.value = 0f; }
    public void clickConfirm() { calls.Add("clickConfirm"); }
    public void clickCancel() { calls.Add("clickCancel"); }
}
