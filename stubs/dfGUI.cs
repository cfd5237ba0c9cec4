// A plain stand-in for dfGUI, the Unity user interface package that the menu uses: it only keeps
// whether a control is shown and enabled, and declares the types that src/Interfaces.cs names. It
// draws nothing; the host's part reads these flags and acts on clicks.
using System;
using UnityEngine;

public class dfControl : MonoBehaviour
{
	public bool IsVisible { get; set; } = true;
	public bool IsEnabled { get; set; } = true;

	public void Show() { IsVisible = true; }
	public void Hide() { IsVisible = false; }
}

public class dfPanel : dfControl { }
public class dfButton : dfControl { }
public class dfRichTextLabel : dfControl { }

public class dfEventCategoryAttribute : Attribute
{
	public dfEventCategoryAttribute(string category) { }
}

public class dfTouchEventArgs { }
public class dfDragEventArgs { }
public class dfFocusEventArgs { }
public class dfList<T> { }
public class dfRenderData { }
public class dfTouchInfo { }
