/*
 * Event data for a grabber state change: mode, new state, an optional description and a Restart
 * flag. Grabber takes its own State from State before calling its handlers, and on an error with
 * Restart set it queues a stop and a new start.
 */
using System;
using System.Net.Sockets;

using FenviVo.Common;

namespace FenviVo.Grabber
{
	public class GrabberStateEventArgs : EventArgs
	{
		private eGrabberState _state = eGrabberState.idle;
		private eGrabberMode _mode = eGrabberMode.web;
		private string _description = "";
		private bool _restart = false;

		public GrabberStateEventArgs(eGrabberMode mode, eGrabberState state)
		{
			_state = state;
			_mode = mode;
		}

		public GrabberStateEventArgs(eGrabberMode mode, eGrabberState state, string description)
		{
			_state = state;
			_mode = mode;
			_description = description;
		}

		public GrabberStateEventArgs(eGrabberMode mode, eGrabberState state, string description, bool restart)
		{
			_state = state;
			_mode = mode;
			_description = description;
			_restart = restart;
		}

		public eGrabberState State { get { return _state; } }
		public eGrabberMode Mode { get { return _mode; } }
		public string Description { get { return _description; } }
		public bool Restart { get { return _restart; } }

		public override string ToString()
		{
			// The description is appended only when it is not empty, giving "web:idle" without one
			// and "web:error, description: ..." with one.
			if(!_description.Equals(""))
			{
				return string.Format("{0}:{1}, description: {2}", _mode, _state, _description);
			}
			else
			{
				return string.Format("{0}:{1}", _mode, _state);
			}
		}
	}
}
