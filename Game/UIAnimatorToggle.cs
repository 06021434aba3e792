/*
 * Keeps a visible flag and mirrors each change into the bool Animator parameter named by
 * m_animatorParameter; Toggle and SetActive go through Show and Hide, which do nothing when the
 * flag already matches.
 */
using UnityEngine;

public class UIAnimatorToggle : MonoBehaviour
{
	[SerializeField]
	private string m_animatorParameter = "On";

	public bool IsVisible { get; protected set; }
	private Animator m_animator;

	private Animator Animator
	{
		get
		{
			// The Animator is cached once found; while none exists, GetComponent runs on every
			// access.
			if( m_animator == null )
			{
				m_animator = GetComponent< Animator >();
			}
			return m_animator;
		}
	}

	public void Toggle()
	{
		if( IsVisible == true )
		{
			Hide();
		}
		else
		{
			Show();
		}
	}

	public void SetActive(bool isActive)
	{
		if( isActive == true )
		{
			Show();
		}
		else
		{
			Hide();
		}
	}

	public void Show()
	{
		if( IsVisible == false )
		{
			if( Animator != null && Animator.isActiveAndEnabled == true )
			{
				Animator.SetBool( m_animatorParameter, true );
			}

			// The flag flips even when no active Animator received the parameter.
			IsVisible = true;
		}
	}

	public void Hide()
	{
		if( IsVisible == true )
		{
			if( Animator != null && Animator.isActiveAndEnabled == true )
			{
				Animator.SetBool( m_animatorParameter, false );
			}

			IsVisible = false;
		}
	}
}
