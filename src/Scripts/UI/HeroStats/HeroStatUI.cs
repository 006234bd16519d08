/*
 * Shows one labelled stat line, optionally with a signed change colored as an increase or
 * decrease. The setters store a title, value and delta, choose a display type, and redraw at once.
 * Calls made before Awake only store their values; Awake draws them after finding the title, value
 * and arrow children. The display types are a title-only effect line, a text value, an integer
 * with arrows, and a localized percentage.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using BC;
using UnityEngine.EventSystems;

public class HeroStatUI : UIBehaviour
{
	#region Defined Types.
	private enum DisplayType
	{
		String, TwoString, Number, PercentStat
	};
	#endregion

	#region Member Fields.
	/// <summary>
	/// Guards UpdateVisual, so setters called before Awake do not touch text objects that have not
	/// been found yet.
	/// </summary>
	private bool	m_initialized = false;
	#endregion

	#region Properties
	private DisplayType type { get; set; }
	private string title { get; set; }
	private string stringValue { get; set; }
	private int intValue { get; set; }
	private int intDelta { get; set; }
	private float percentValue { get; set; }
	private float percentDelta { get; set; }
	private bool isDirty { get; set; }
	private TextMeshProUGUI titleText { get; set; }
	private TextMeshProUGUI valueText { get; set; }
	private Image arrowUp { get; set; }
	private Image arrowDown { get; set; }
	#endregion

	#region Awake.
	protected override void Awake()
	{
		base.Awake();

		GameObject go = gameObject.FindChildByName( "Title", true );
		if ( go != null )
			titleText = go.GetComponent<TextMeshProUGUI>();

		go = gameObject.FindChildByName( "Value", true );
		if ( go != null )
			valueText = go.GetComponent<TextMeshProUGUI>();

		go = gameObject.FindChildByName( "arrow_up", true );
		if ( go != null )
			arrowUp = go.GetComponent<Image>();

		go = gameObject.FindChildByName( "arrow_down", true );
		if ( go != null )
			arrowDown = go.GetComponent<Image>();

		m_initialized = true;

		UpdateVisual();
	}
	#endregion

	#region Methods
	private void UpdateVisual()
	{
		if ( !m_initialized )
			return;

		if ( titleText != null )
			titleText.text = title;
		// A zero delta gives a clear color, a positive delta the increase color and a negative
		// delta the decrease color. The arrows use the same color.
		Color deltaTextColor = intDelta == 0 ? Color.clear : ( intDelta > 0 ? BehaviourSingleton<ColorManager>.Instance.GetColor( "increasecolor" ) : BehaviourSingleton<ColorManager>.Instance.GetColor( "decreasecolor" ) );

		switch( type )
		{
			// Effect lines carry the sign and color on the title and blank the value. For example,
			// delta 2 with title "Armor" renders "+Armor" in the increase color.
			case DisplayType.String:
				valueText.text = string.Empty;
				if ( intDelta != 0 )
				{
					if ( titleText != null )
					{
						string sign = ( intDelta > 0 ? "+" : "-" );
						titleText.text = string.Format( "<color={0}>{1}{2}</color>", deltaTextColor.ToRGBHex(), sign, title );
					}
				}
				else
				{
					if ( titleText != null )
						titleText.text = title;
				}
				if ( arrowUp != null )
					arrowUp.gameObject.SetActive( false );
				if ( arrowDown != null )
					arrowDown.gameObject.SetActive( false );
				break;
			case DisplayType.TwoString:
				if ( intDelta != 0 )
				{
					string sign = ( intDelta > 0 ? "+" : "-" );
					// Only the delta's sign and absolute value follow the text. For example, delta
					// -3 appends "(-3)" in the decrease color.
					valueText.text = string.Format( "{0} <color={1}>({2}{3})</color>", stringValue, deltaTextColor.ToRGBHex(), sign, Math.Abs( intDelta ) );
				}
				else
				{
					valueText.text = stringValue;
				}
				if ( arrowUp != null )
					arrowUp.gameObject.SetActive( false );
				if ( arrowDown != null )
					arrowDown.gameObject.SetActive( false );
				break;
			case DisplayType.Number:
				if ( intDelta != 0 )
				{
					string sign = ( intDelta > 0 ? "+" : "-" );
					// For example, value 10 with delta 2 shows "10 (+2)", with the bracket part
					// colored and the up arrow visible.
					valueText.text = string.Format( "{0} <color={1}>({2}{3})</color>", intValue, deltaTextColor.ToRGBHex(), sign, Math.Abs( intDelta ) );
				}
				else
				{
					valueText.text = intValue.ToString();
				}
				if ( arrowUp != null )
				{
					arrowUp.color = deltaTextColor;
					arrowUp.gameObject.SetActive( intDelta > 0 );
				}
				if ( arrowDown != null )
				{
					arrowDown.color = deltaTextColor;
					arrowDown.gameObject.SetActive( intDelta < 0 );
				}
				break;
			case DisplayType.PercentStat:
				if ( intDelta != 0 )
				{
					string sign = ( intDelta > 0 ? "+" : "-" );
					// The shown sign follows percentDelta. Whether a delta appears at all, and
					// which color and arrow apply, follow intDelta.
					string percentSign = ( percentDelta > 0 ? "+" : "-" );
					valueText.text = string.Format( "{0} <color={1}>({2}{3})</color>", Singleton<Localization>.Instance.GetPercentage( percentValue ), deltaTextColor.ToRGBHex(), percentSign, Singleton<Localization>.Instance.GetPercentage( Math.Abs( percentDelta ) ) );
				}
				else
				{
					// With no int delta, the integer value is shown in parentheses after the
					// localized percentage.
					valueText.text = string.Format( "{0} ({1})", Singleton<Localization>.Instance.GetPercentage( percentValue ), intValue );
				}
				if ( arrowUp != null )
				{
					arrowUp.color = deltaTextColor;
					arrowUp.gameObject.SetActive( intDelta > 0 );
				}
				if ( arrowDown != null )
				{
					arrowDown.color = deltaTextColor;
					arrowDown.gameObject.SetActive( intDelta < 0 );
				}
				break;
		}
	}

	private void LateUpdate()
	{
		if ( isDirty )
		{
			UpdateVisual();
			isDirty = false;
		}
	}

	/// <summary>
	/// Only the title and delta matter for this type; any earlier value fields are left as they
	/// were.
	/// </summary>
	public void SetEffect( string _title, int _delta )
	{
		title = _title;
		intDelta = _delta;
		type = DisplayType.String;
		UpdateVisual();
	}

	/// <summary>
	/// Resets any earlier delta, so the line shows the plain string value.
	/// </summary>
	public void Set( string _title, string _value )
	{
		title = _title;
		stringValue = _value;
		intDelta = 0;
		type = DisplayType.TwoString;
		UpdateVisual();
	}

	public void Set( string _title, string _value, int _delta )
	{
		title = _title;
		stringValue = _value;
		intDelta = _delta;
		type = DisplayType.TwoString;
		UpdateVisual();
	}

	/// <summary>
	/// With the default delta of 0, the bare number is shown and both arrows are hidden.
	/// </summary>
	public void Set( string _title, int _value, int _delta = 0 )
	{
		title = _title;
		intValue = _value;
		intDelta = _delta;
		type = DisplayType.Number;
		UpdateVisual();
	}

	public void SetPercent( string _title, float _percentValue, float _percentDelta, int _intValue, int _delta = 0 )
	{
		title = _title;
		percentValue = _percentValue;
		percentDelta = _percentDelta;
		intValue = _intValue;
		intDelta = _delta;
		type = DisplayType.PercentStat;
		UpdateVisual();
	}

	#endregion
}
