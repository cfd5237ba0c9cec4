using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The event category attributes group these handlers in the dfGUI editor.
/// </summary>
[dfEventCategory("Child Controls")]
public delegate void ChildControlEventHandler( dfControl container, dfControl child );

[dfEventCategory("General")]
public delegate void ControlCallbackHandler( dfControl control );

[dfEventCategory("Mouse Input")]
public delegate void ControlMultiTouchEventHandler( dfControl control, dfTouchEventArgs touchData );

[dfEventCategory("Drag and Drop")]
public delegate void DragEventHandler( dfControl control, dfDragEventArgs dragEvent );

[dfEventCategory("Focus")]
public delegate void FocusEventHandler( dfControl control, dfFocusEventArgs args );

/// <summary>
/// Represents a host object that can contain other controls, and implements
/// the methods required to add controls to itself.  
/// </summary>
public interface IDFControlHost
{
	/// <summary>
	/// Creates and adds a control instance to itself as a child control
	/// </summary>
	T AddControl<T>() where T : dfControl;

	/// <summary>
	/// Creates and adds a control instance to itself as a child control
	/// </summary>
	/// <param name="ControlType">The type of control to instantiate and add</param>
	/// <returns>The instance of <paramref name="T"/> that was instantiated and added.</returns>
	dfControl AddControl( Type ControlType );

	/// <summary>
	/// Adds the specified control instance as a child control 
	/// </summary>
	/// <param name="child">The control instance to be added</param>
	void AddControl( dfControl child );

	/// <summary>
	/// Instantiates a prefab and adds the cloned copy to itself as a child control
	/// </summary>
	/// <param name="prefab">The prefab instance to instantiate</param>
	dfControl AddPrefab( GameObject prefab );
}

/// <summary>
/// Implemented by controls that want to render more than one set
/// of renderdata for their visual appearance
/// </summary>
public interface IDFMultiRender
{
	dfList<dfRenderData> RenderMultiple();
}

/// <summary>
/// A simple interface to represent the input features that a touch input mechanism
/// needs to implement 
/// </summary>
public interface IDFTouchInputSource
{
	/// <summary>
	/// The total number of touches detected per update
	/// </summary>
	int TouchCount { get; }

	/// <summary>
	/// List of all detected touch events, up to the size of <see cref="dfTouch.MAX_TOUCH_COUNT">dfTouch.MAX_TOUCH_COUNT</see>
	/// </summary>
	IList<dfTouchInfo> Touches { get; }

	/// <summary>
	/// Process touch input and update values in <see cref="Touches">Touches</see>
	/// </summary>
	void Update();

	/// <summary>
	/// Retrieve information about a one of the active touches at a specific <paramref name="index"/>.
	/// </summary>
	/// <param name="index"></param>
	/// <returns></returns>
	dfTouchInfo GetTouch( int index );
}

/// <summary>
/// Implemented by a <see cref="dfDataBindingComponent">dfDataBindingComponent</see> to provide
/// a generic API for all binding components
/// </summary>
public interface IDataBindingComponent
{
	void Bind();
	void Unbind();
}
