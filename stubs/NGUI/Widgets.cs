// Stand-in for the UI kit's widgets and panels: each keeps its values; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	public enum Pivot { Top = 1, Center = 4 } // row * 3 + column, from the top left
	public Color color = Color.white;
	public int depth, width = 100, height = 100;
	public Pivot pivot = Pivot.Center;
	public float alpha { get { return color.a; } set { color.a = value; } }
}

public class UILabel : UIWidget
{
	public enum Overflow { ShrinkContent, ResizeFreely, ResizeHeight }
	public enum Effect { Outline = 2 }
	public string text = "";
	public Font trueTypeFont;
	public int fontSize = 16, spacingY;
	public Overflow overflowMethod = Overflow.ShrinkContent;
	public Effect effectStyle;
	public Color effectColor = Color.black;
	public Vector2 effectDistance = Vector2.one;

	void Update() { CalculateBounds(); }

	// Lays the text out (a character is half the font size wide, lines wrap at the width) and resizes as the overflow asks.
	public void CalculateBounds()
	{
		bool free = overflowMethod == Overflow.ResizeFreely;
		if (!free && overflowMethod != Overflow.ResizeHeight) return;
		int lines = 0, longest = 0;
		foreach (string line in (text ?? "").Split('\n'))
		{
			int px = (int)Math.Ceiling(line.Length * fontSize * 0.5f);
			longest = Math.Max(longest, px);
			lines += free ? 1 : Math.Max(1, (int)Math.Ceiling(px / (float)Math.Max(1, width)));
		}
		if (free) width = longest;
		height = lines * fontSize + (lines - 1) * spacingY;
	}
}

public class UISprite : UIWidget
{
	public string spriteName;
	public float fillAmount = 1f;
	// No atlas art here, so the sprite's size stays as set.
	public void MakePixelPerfect() { }
}

public class UITexture : UIWidget
{
	public Texture mainTexture;
}

public class UIPanel : MonoBehaviour
{
	public float alpha = 1f;
	public UIDrawCall.Clipping clipping;
}

public class UIDrawCall
{
	public enum Clipping { None, SoftClip }
}

public class UIRoot : MonoBehaviour { }

public class UISlider : MonoBehaviour
{
	[SerializeField] float mValue = 1f;
	public List<EventDelegate> onChange = new List<EventDelegate>();
	public float value
	{
		get { return mValue; }
		set
		{
			value = Mathf.Clamp01(value);
			if (mValue == value) return;
			mValue = value;
			EventDelegate.Execute(onChange);
		}
	}
}

public class UIScrollView : MonoBehaviour
{
	// Nothing drags the view here, so it never leaves its start.
	public void ResetPosition() { }
}

public class UIDragScrollView : MonoBehaviour
{
	public UIScrollView scrollView;
}

public static class Localization
{
	// No language file is loaded, so a key stands for itself.
	public static string Localize(string key) => key;
}

public class UILocalize : MonoBehaviour
{
	public string key;
	void Start() { Localize(); }
	public void Localize()
	{
		UILabel label = GetComponent<UILabel>();
		if (label && !string.IsNullOrEmpty(key)) label.text = Localization.Localize(key);
	}
}
