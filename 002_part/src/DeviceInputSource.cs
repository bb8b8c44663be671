/*
 * Wraps a device monitor as an input source. The constructor creates the monitor, subscribes to
 * its change notifications and caches its joystick list. Each change notification replaces that
 * cached list and is then re-raised to this class's own subscribers. Update drains the monitor's
 * event queue, and UpdateDevices and UpdateFinished walk the cached joysticks once per update
 * loop.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Rewired;
using Rewired.Data.Mapping;
using Rewired.Interfaces;
using Rewired.Internal;

internal class DeviceInputSource : IDisposable, IInputSource {

	private InputDeviceMonitor
	_deviceMonitor;

	// Joysticks
	private List<InputDevice>
	joystickSources;

	private bool isDisposed;

	public DeviceInputSource(Rewired.Config.UpdateLoopSetting updateLoopSetting, bool handleJoysticks, bool handleUnifiedMouse, bool handleUnifiedKeyboard, bool useCustomDrivers) {
		try {
			_deviceMonitor = new InputDeviceMonitor();
		} catch(Exception ex) {
			// If the monitor cannot be created, the instance is disposed before rethrowing;
			// Dispose skips the null monitor.
			Dispose();
			throw ex;
		}
		_deviceMonitor.DevicesChanged += HandleDeviceInfoChangedEvent;
		InitLocal();
	}

	#region Events

	// IInputSource Implementation

	private event System.Action _DeviceChangedEvent;
	[CustomObfuscation(rename=false)]
	public event System.Action DeviceChangedEvent { add { _DeviceChangedEvent += value; } remove { _DeviceChangedEvent -= value; } }

	[CustomObfuscation(rename=false)]
	public void SystemDeviceConnected() { throw new NotImplementedException(); }
	[CustomObfuscation(rename=false)]
	public void SystemDeviceDisconnected() { throw new NotImplementedException(); }

	#endregion

	[CustomObfuscation(rename=false)]
	public void Update() {
		_deviceMonitor.DrainEventQueue();
	}

	[CustomObfuscation(rename=false)]
	public void UpdateDevices(UpdateLoopType updateLoop) {
		for(int i = 0; i < joystickSources.Count; i++) {
			InputDevice src = joystickSources[i];
			((InputDeviceBase)src).Update(updateLoop);
		}
	}

	[CustomObfuscation(rename=false)]
	public void UpdateFinished() {
		for(int i = 0; i < joystickSources.Count; i++) {
			InputDevice src = joystickSources[i];
			if(src != null) ((InputDeviceBase)src).UpdateFinished();
		}
	}

	[CustomObfuscation(rename=false)]
	public IList<T> GetJoysticks<T>() where T : class {
		// The `as` cast returns null unless the cached list is itself an `IList<T>` for the
		// requested T.
		return joystickSources as IList<T>;
	}

	private void InitLocal() {
		joystickSources = _deviceMonitor.GetJoysticks();
	}

	#region Events

	private void HandleDeviceInfoChangedEvent() {
		// The list is refreshed before notifying, so handlers calling GetJoysticks see the new
		// devices.
		InitLocal();
		if(_DeviceChangedEvent != null) _DeviceChangedEvent();
	}

	#endregion

	// IDisposable

	public void Dispose() {
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	~DeviceInputSource() {
		Dispose(false);
	}
	
	protected virtual void Dispose(bool disposing) {
		// Repeated calls do nothing. The finalizer passes false, so the monitor is only disposed
		// on the explicit Dispose path.
		if(isDisposed) return;
		if(disposing) {
			if(_deviceMonitor != null) _deviceMonitor.Dispose();
		}
		isDisposed = true;
	}
}
