/*
 * Shows the current mission's name in a text label over a semi-transparent background. Both fade
 * in when a mission starts and fade out some seconds after it completes. It listens to
 * MissionManager's start and completion events and resolves the started id to a name through
 * MissionManager's availableMissions list. Both fades share one coroutine handle, so each new fade
 * stops the one before it, and isMissionActive keeps a second start from re-running the fade-in
 * while the label is already shown.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MissionUIManager : MonoBehaviour
{
    public static MissionUIManager Instance { get; private set; }

    [SerializeField] private TMP_Text missionStatusText;
    [SerializeField] private Image backgroundImage;
    /// <summary>
    /// Both fades take fadeDuration; fadeOutDelay is the wait before the fade-out begins.
    /// </summary>
    private float fadeDuration = 1.0f;
    private float fadeOutDelay = 10.0f;

    private Coroutine fadeCoroutine;
    /// <summary>
    /// True from a shown start until CompleteMission; while true, a new start only swaps the text.
    /// </summary>
    private bool isMissionActive = false;

    private void Start()
    {
        // Subscribing here, after Awake, needs MissionManager.Instance to be set already.
        MissionManager.Instance.OnMissionStarted += HandleMissionStarted;
        MissionManager.Instance.OnMissionCompleted += HandleMissionCompleted;
    }

    private void OnDestroy()
    {
        if (MissionManager.Instance != null)
        {
            MissionManager.Instance.OnMissionStarted -= HandleMissionStarted;
            MissionManager.Instance.OnMissionCompleted -= HandleMissionCompleted;
        }
    }

    private void HandleMissionStarted(int missionId)
    {
        // An id with no matching entry leaves the label unchanged and starts no fade.
        var mission = MissionManager.Instance.availableMissions.Find(m => m.missionId == missionId);
        if (mission != null)
        {
            UpdateMissionStatus(mission.missionName ?? "");
        }
    }

    private void HandleMissionCompleted()
    {
        CompleteMission();
    }


    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);

        SetVisibility(false);
    }

    // Called when a mission starts.
    public void UpdateMissionStatus(string message)
    {
        if (missionStatusText == null) return;

        // If no mission is active, fade in.
        if (!isMissionActive)
        {
            // Only one fade may run at a time: without this stop, a running fade and this fade-in
            // would both write alpha each frame.
            if (fadeCoroutine != null)
                StopCoroutine(fadeCoroutine);
            fadeCoroutine = StartCoroutine(FadeIn());
            isMissionActive = true;
        }
        missionStatusText.text = message;
    }

    // Called when the mission is completed.
    public void CompleteMission()
    {
        // The next mission fades in and stops this fade-out, even while it is still waiting.
        isMissionActive = false;
        if (fadeCoroutine != null)
            StopCoroutine(fadeCoroutine);
        fadeCoroutine = StartCoroutine(FadeOutAndHide());
    }

    private void SetVisibility(bool visible)
    {
        SetAlpha(visible ? 1f : 0f, visible ? 0.3529412f : 0f);
    }

    private void SetAlpha(float textAlpha, float imageAlpha)
    {
        if (missionStatusText != null)
        {
            // Color is a struct, so it is copied, its alpha changed, and the copy assigned back;
            // RGB stays as set in the editor.
            Color c = missionStatusText.color;
            c.a = textAlpha;
            missionStatusText.color = c;
        }
        if (backgroundImage != null)
        {
            Color c = backgroundImage.color;
            c.a = imageAlpha;
            backgroundImage.color = c;
        }
    }

    // Fades in both text and background over fadeDuration seconds.
    private IEnumerator FadeIn()
    {
        float elapsed = 0f;
        while (elapsed < fadeDuration)
        {
            elapsed += Time.deltaTime;
            // t can pass 1 on the last frame and Mathf.Lerp clamps it. With fadeDuration 1 and
            // 0.4-second frames, t runs 0.4, 0.8, 1.2, ending exactly at full alpha.
            float t = elapsed / fadeDuration;
            float textAlpha = Mathf.Lerp(0f, 1f, t);
            float imageAlpha = Mathf.Lerp(0f, 0.3529412f, t);
            SetAlpha(textAlpha, imageAlpha);
            yield return null;
        }
    }

    // Waits fadeOutDelay seconds, then fades out over fadeDuration seconds before hiding.
    private IEnumerator FadeOutAndHide()
    {
        yield return new WaitForSeconds(fadeOutDelay);

        float elapsed = 0f;
        while (elapsed < fadeDuration)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / fadeDuration;
            // The fade-out always starts from full alpha, whatever alpha the label had when the
            // coroutine began.
            float textAlpha = Mathf.Lerp(1f, 0f, t);
            float imageAlpha = Mathf.Lerp(0.3529412f, 0f, t);
            SetAlpha(textAlpha, imageAlpha);
            yield return null;
        }
        SetAlpha(0f, 0f);
    }
}
