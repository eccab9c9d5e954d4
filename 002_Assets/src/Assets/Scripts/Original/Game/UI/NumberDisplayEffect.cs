/*
 * Pops up a number at a world position and then hides itself. A UIPlayTween set to disable after
 * playing forward does the hiding; without one, the object hides after one second. Missing
 * references are looked up among the children in Awake. A registered callback hears each disable,
 * so a caller can reclaim the object when it hides.
 */
using UnityEngine;
using System.Collections;
using System;

public class NumberDisplayEffect : MonoBehaviour {
    [SerializeField]
    protected NumberUI _numberUI;
    [SerializeField]
    protected TweenNumberUI _tweenNumberUI;
    [SerializeField]
    protected UIPlayTween _playTween;

    public NumberUI NumberUI { get { return _numberUI; } }
    public TweenNumberUI TweenNumber { get { return _tweenNumberUI; } }
    public UIPlayTween PlayTween { get { return _playTween; } }

    private Action<NumberDisplayEffect> OnDisableAction;

    private void Awake()
    {
        if (_numberUI == null)
        {
            _numberUI = HelpTools.GetComponentInChildren<NumberUI>(this, true);
        }

        if (_playTween == null)
        {
            _playTween = HelpTools.GetComponentInChildren<UIPlayTween>(this, true);
        }

        if (_playTween != null)
        {
            _playTween.disableWhenFinished = AnimationOrTween.DisableCondition.DisableAfterForward;
        }

        if (_tweenNumberUI == null)
        {
            _tweenNumberUI = HelpTools.GetComponentInChildren<TweenNumberUI>(this, true);
        }
    }

    private void OnDisable()
    {
        // The callback runs on every disable, whether it comes from the tween, DisableSelf or
        // Hide, and it runs before coroutines are stopped.
        if(OnDisableAction != null)
        {
            OnDisableAction.Invoke(this);
        }

        StopAllCoroutines();
    }

    public void Show(int value)
    {
        Show(value, gameObject.transform.position);
    }

    public void Show(int value, Vector3 worldPosition)
    {
        transform.position = worldPosition;

        gameObject.SetActive(true);

        if (PlayTween != null)
        {
            PlayTween.Play(true);
        }
        else
        {
            StartCoroutine(DisableSelf());
        }

        // A TweenNumberUI takes precedence, and only its target value is set; NumberUI is written
        // only when there is no tween.
        if (TweenNumber != null)
        {
            TweenNumber.to = value;
        }
        else if (NumberUI != null)
        {
            NumberUI.Value = value;
        }
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    private IEnumerator DisableSelf()
    {
        yield return new WaitForSeconds(1.0f);
        
        gameObject.SetActive(false);
    }

    public void RegisterOnDisableEvent(Action<NumberDisplayEffect> action)
    {
        // Removing first keeps any handler registered at most once.
        OnDisableAction -= action;
        OnDisableAction += action;
    }

    public void UnregisterOnDisableEvent(Action<NumberDisplayEffect> action)
    {
        OnDisableAction -= action;
    }
}
