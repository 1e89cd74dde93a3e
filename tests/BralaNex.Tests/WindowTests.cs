using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using BralaNex.ColumnEditors;
using BralaNex.DataAccess;
using Xunit;

namespace BralaNex.Tests
{
	/// <summary>
	/// A test class that opens windows: a temporary offline store, its lookups, and Mono's WinForms
	/// context on the test's thread, with the helpers those tests share.
	/// </summary>
	public abstract class WindowTests : IDisposable
	{
		protected readonly string _file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
		protected readonly NotesDataAccess _data;
		protected readonly VentsimNoteLookups _lookups;
		private readonly SynchronizationContext _savedContext = SynchronizationContext.Current;

		/// <param name="useWindowsContext">False for a class with async tests, whose awaits would
		/// wait for a message loop that nothing runs; it takes the context itself where it opens a window.</param>
		protected WindowTests(bool useWindowsContext = true)
		{
			// Continuations of the windows' async handlers run on this thread, pumped by PumpUntil.
			if (useWindowsContext)
				UseWindowsContextOnThisThread();
			_data = new NotesDataAccess(_file);
			_lookups = new VentsimNoteLookups(_data);
		}

		public virtual void Dispose()
		{
			SynchronizationContext.SetSynchronizationContext(_savedContext);
			File.Delete(_file);
		}

		/// <summary>
		/// Mono posts every WindowsFormsSynchronizationContext's work to one control, made on the
		/// first thread that used one, and only that thread's message loop runs it; the tests run
		/// on several threads, so each test gives it a control of its own thread (as .NET does).
		/// </summary>
		protected static void UseWindowsContextOnThisThread()
		{
			var control = new Control();
			control.CreateControl();
			typeof(WindowsFormsSynchronizationContext).GetField("invoke_control", BindingFlags.NonPublic | BindingFlags.Static)?.SetValue(null, control);
			SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
		}

		/// <summary>
		/// Runs the window's messages until the condition holds; fails after 20 seconds.
		/// </summary>
		protected static void PumpUntil(Func<bool> done)
		{
			var until = DateTime.UtcNow.AddSeconds(20);
			while (!done())
			{
				Assert.True(DateTime.UtcNow < until, "timed out");
				Application.DoEvents();
				Thread.Sleep(20);
			}
		}

		/// <summary>
		/// Reads a non-public field of the owner, declared by its type or by one of its base types.
		/// </summary>
		protected static T Field<T>(object owner, string name)
		{
			for (var type = owner.GetType(); type != null; type = type.BaseType)
			{
				var field = type.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
				if (field != null)
					return (T)field.GetValue(owner);
			}
			throw new ArgumentException(name);
		}

		/// <summary>
		/// Waits for a data call off this thread, whose messages only PumpUntil runs.
		/// </summary>
		protected static T Wait<T>(Func<Task<T>> call) => Task.Run(call).GetAwaiter().GetResult();

		protected static void Wait(Func<Task> call) => Task.Run(call).GetAwaiter().GetResult();
	}
}
