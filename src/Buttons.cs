/*
 * Fades a chosen UI object out or in over fadeDuration seconds by driving the alpha of its
 * CanvasGroup from a coroutine, adding a CanvasGroup first if the object has none. HideWithFade
 * and LookWithFade both stop every coroutine on this component before starting their own, so two
 * fades never write the same alpha at once.
 */
using UnityEngine;
using System.Collections;

public class Buttons : MonoBehaviour
{
    // Устанавливаем UI элемент Image из Inspector
    public GameObject targetUIElement; 
    public float fadeDuration = 0.5f; // Длительность растворения

    public void HideWithFade()
    {
        if (targetUIElement != null)
        {
            // A fade still running is stopped, so the later request decides the end state.
            StopAllCoroutines();
            StartCoroutine(FadeOut(targetUIElement));
        }
    }
    
    public void LookWithFade()
    {
        if (targetUIElement != null)
        {
            // Same reason as in HideWithFade: the newest request wins.
            StopAllCoroutines();
            StartCoroutine(FadeIn(targetUIElement));
        }
    }


    private IEnumerator FadeOut(GameObject uiElement)
    {
        CanvasGroup canvasGroup = uiElement.GetComponent<CanvasGroup>();

        if (canvasGroup == null)
        {
            canvasGroup = uiElement.AddComponent<CanvasGroup>(); 
        }

        float startAlpha = canvasGroup.alpha;
        float elapsedTime = 0;

        // Mathf.Lerp clamps its third argument to 0..1, so an overshooting last frame still lands
        // exactly on 0; e.g. fadeDuration 0.5 and 0.1 s frames give 0.8, 0.6 … of startAlpha. With
        // fadeDuration 0 or less the loop is skipped and the object is hidden at once.
        while (elapsedTime < fadeDuration)
        {
            elapsedTime += Time.deltaTime;
            canvasGroup.alpha = Mathf.Lerp(startAlpha, 0, elapsedTime / fadeDuration);
            yield return null; // Ждем следующий кадр
        }

        // По завершении растворения, можно отключить объект (если действительно нужно скрыть)
        uiElement.SetActive(false); 
        // Alpha goes back to 1 after deactivation, so an object reactivated by other code is fully
        // visible.
        canvasGroup.alpha = 1;
    }
    
    private IEnumerator FadeIn(GameObject uiElement)
    {
        CanvasGroup canvasGroup = uiElement.GetComponent<CanvasGroup>();

        if (canvasGroup == null)
        {
            canvasGroup = uiElement.AddComponent<CanvasGroup>(); 
        }

        uiElement.SetActive(true); 
        canvasGroup.alpha = 0;
        float startAlpha = canvasGroup.alpha;
        float elapsedTime = 0;

        while (elapsedTime < fadeDuration)
        {
            elapsedTime += Time.deltaTime;
            canvasGroup.alpha = Mathf.Lerp(startAlpha, 1, elapsedTime / fadeDuration);
            yield return null; // Ждем следующий кадр
        }
        // Needed when fadeDuration is 0 or less, since the loop then never runs and alpha would
        // stay 0.
        canvasGroup.alpha = 1;
    }
}
