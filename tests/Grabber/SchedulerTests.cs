using System;
using System.Collections.Generic;
using FenviVo.Common;
using FenviVo.Grabber;
using FenviVo.Tests.Broadcast;
using FenviVo.Tests.GrabberCore;
using Xunit;
using GrabberDevice = FenviVo.Grabber.Grabber;

namespace FenviVo.Tests.Scheduler
{
	public class SchedulerTests
	{
		/// <summary>
		/// The window is [On, Off) by time of day; AlwaysOn overrides it.
		/// </summary>
		[Fact]
		public void ActiveInsideTheWindowOrAlwaysOn_NotOutside()
		{
			using (GrabberRun run = new GrabberRun())
			{
				GrabControl control = run.Create();
				GrabberProfile profile = GrabberRun.ProfileOf(control, 0);
				DateTime today = DateTime.Today;

				profile.On = today;
				profile.Off = today.AddDays(1).AddSeconds(-1);
				Assert.True(control.ShouldGrabberBeActive(profile));

				// The half of the day that does not hold now: before On, or after Off.
				profile.On = today.AddHours(DateTime.Now.Hour < 12 ? 13 : 1);
				profile.Off = profile.On.AddHours(10);
				Assert.False(control.ShouldGrabberBeActive(profile));

				profile.AlwaysOn = true;
				Assert.True(control.ShouldGrabberBeActive(profile));
			}
		}

		/// <summary>
		/// The scheduler, switched on as the tray item does, starts both due cameras one at a time
		/// five seconds apart, then stops the one whose window is left.
		/// </summary>
		[Fact]
		public void Scheduler_StartsDueCamerasFiveSecondsApart_AndStopsOneOutsideItsWindow()
		{
			using (BroadcastRun run = new BroadcastRun(eTransport.tcp, false))
			{
				GrabControl control = run.Start();
				Dictionary<int, DateTime> starts = new Dictionary<int, DateTime>();
				for (int id = 0; id < 2; id++)
				{
					GrabberDevice camera = run.Camera(id);
					camera.Profile.AlwaysOn = true;
					camera.StateEventHandler += delegate(object sender, GrabberStateEventArgs e)
					{
						lock (starts) if (e.State == eGrabberState.starting && !starts.ContainsKey(camera.ID)) starts[camera.ID] = DateTime.Now;
					};
				}

				control.StartScheduledTasks();
				Assert.True(Poll.Until(() => run.Camera(0).State == eGrabberState.running && run.Camera(1).State == eGrabberState.running, 30000));
				double gap = Math.Abs((starts[1] - starts[0]).TotalSeconds);
				Assert.InRange(gap, 4.5, 8.0);

				run.Camera(0).Profile.AlwaysOn = false;
				Assert.True(Poll.Until(() => run.Camera(0).State == eGrabberState.idle, 10000));
				Assert.Equal(eGrabberState.running, run.Camera(1).State);
			}
		}
	}
}
