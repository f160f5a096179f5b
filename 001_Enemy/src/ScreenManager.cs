/*
 * Keeps one animated UI panel open at a time. OpenPanel activates and raises a panel, closes the
 * previous one, sets its Open bool and selects its first active, interactable Selectable.
 * CloseCurrent clears Open and restores the selection saved when that panel opened. It then starts
 * a coroutine that deactivates the panel once its animator reaches Closed.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;
using UnityEngine.UI;

public class ScreenManager : MonoBehaviour
{
	public Animator startButton;
	public Animator settingsButton;
	public Animator initiallyOpen;
	private Animator m_Open;
	private int m_OpenParameterId;
	private GameObject m_PreviouslySelected;

	const string k_OpenTransitionName = "Open";
	const string k_ClosedStateName = "Closed";

	public void OpenSettings()
	{
		startButton.SetBool("isHidden", true);
		settingsButton.SetBool("isHidden", true);
	}
	
	public void OnEnable()
	{
		m_OpenParameterId = Animator.StringToHash(k_OpenTransitionName);
		
		if (initiallyOpen == null)
		{
			return;
		}
		
		OpenPanel(initiallyOpen);
	}

	public void OpenPanel (Animator anim)
	{
		// Reopening the panel that is already open does nothing.
		if (m_Open == anim)
		{
			return;
		}
		
		anim.gameObject.SetActive(true);
		// Read before CloseCurrent, which restores the older selection; reading it afterwards
		// would save that one instead.
		var newPreviouslySelected = EventSystem.current.currentSelectedGameObject;
		anim.transform.SetAsLastSibling();
	
		CloseCurrent();
	
		m_PreviouslySelected = newPreviouslySelected;
	
		m_Open = anim;
		m_Open.SetBool(m_OpenParameterId, true);
	
		GameObject go = FindFirstEnabledSelectable(anim.gameObject);
	
		SetSelected(go);
	}

	static GameObject FindFirstEnabledSelectable (GameObject gameObject)
	{
		GameObject go = null;
		var selectables = gameObject.GetComponentsInChildren<Selectable>(true);
		foreach (var selectable in selectables)
		{
			if (selectable.IsActive() && selectable.IsInteractable())
			{
				go = selectable.gameObject;
				break;
			}
		}
		return go;
	}

	public void CloseCurrent()
	{
		if (m_Open == null)
		{
			return;
		}

		m_Open.SetBool(m_OpenParameterId, false);
		SetSelected(m_PreviouslySelected);
		StartCoroutine(DisablePanelDeleyed(m_Open));
		m_Open = null;
	}

	IEnumerator DisablePanelDeleyed(Animator anim)
	{
		bool closedStateReached = false;
		bool wantToClose = true;
		while (!closedStateReached && wantToClose)
		{
			if (!anim.IsInTransition(0))
			{
				closedStateReached = anim.GetCurrentAnimatorStateInfo(0).IsName(k_ClosedStateName);
			}

			// If the panel is opened again before it reaches Closed, Open is true, the loop ends
			// and the panel stays active.
			wantToClose = !anim.GetBool(m_OpenParameterId);
	
			yield return new WaitForEndOfFrame();
		}
	
		if (wantToClose)
		{
			anim.gameObject.SetActive(false);
		}
	}

	void SetSelected(GameObject go)
	{
		EventSystem.current.SetSelectedGameObject(go);
		var standaloneInputModule = EventSystem.current.currentInputModule as StandaloneInputModule;
		// The selection is kept only under a StandaloneInputModule; with any other module, or
		// none, it is cleared right after being set.
		if (standaloneInputModule != null)
		{
			return;
		}
		EventSystem.current.SetSelectedGameObject(null);
	}
}
