/*
 * Every frame, sets the animator integer "Variant" to a random value between m_minVariant and
 * m_maxVariant inclusive. Nothing is set when the minimum is above the maximum.
 */
using System;
using UnityEngine;

public class AnimationVariantSetter : MonoBehaviour
{
	private Animator m_animator;

	public int m_minVariant;

	public int m_maxVariant;

	private void Awake()
	{
		this.m_animator = base.GetComponent<Animator>();
	}

	private void Update()
	{
		if (this.m_minVariant <= this.m_maxVariant)
		{
			// The integer Random.Range excludes its maximum, hence the +1: min 0 and max 2 picks
			// 0, 1 or 2.
			int integer = UnityEngine.Random.Range(this.m_minVariant, this.m_maxVariant + 1);
			this.m_animator.SetInteger("Variant", integer);
		}
	}
}
