/*
 * Defines the exceptions reported when a module fails to load, and a process-wide stack of cleanup
 * handlers that run when the application domain unloads or the process exits. ModuleUninitializer
 * is created once by its static constructor, and its instance constructor registers
 * SingletonDomainUnload for both events. AddHandler pushes handlers under a shared lock, and the
 * unload callback takes the same lock to run them.
 */
using System;
using System.Collections;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.Serialization;
using System.Security;
using System.Threading;

namespace b
{
	[Serializable]
	internal class ModuleLoadException : Exception
	{
		public const string Nested = "A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n";

		protected ModuleLoadException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		public ModuleLoadException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		public ModuleLoadException(string message)
			: base(message)
		{
		}
	}

	[Serializable]
	internal class ModuleLoadExceptionHandlerException : ModuleLoadException
	{
		private const string formatString = "\n{0}: {1}\n--- Start of primary exception ---\n{2}\n--- End of primary exception ---\n\n--- Start of nested exception ---\n{3}\n--- End of nested exception ---\n";

		private Exception _NestedException;

		public Exception NestedException
		{
			get
			{
				return _NestedException;
			}
			set
			{
				_NestedException = value;
			}
		}

		protected ModuleLoadExceptionHandlerException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// This reads back the value that GetObjectData stores under "NestedException". The two
			// key strings must match, or GetValue throws during deserialization.
			NestedException = (Exception)info.GetValue("NestedException", typeof(Exception));
			GC.KeepAlive(this);
		}

		public ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException)
			: base(message, innerException)
		{
			NestedException = nestedException;
		}

		[SecurityCritical]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("NestedException", NestedException, typeof(Exception));
			GC.KeepAlive(this);
		}

		/// <summary>
		/// The report is built from formatString using the type, the message, the inner exception
		/// text and the nested exception text. A null message or a missing inner or nested
		/// exception becomes an empty string, so both marker sections always appear. For example,
		/// with no nested exception the nested section is printed empty.
		/// </summary>
		public override string ToString()
		{
			object obj;
			if (InnerException != null)
			{
				obj = InnerException.ToString();
			}
			else
			{
				obj = string.Empty;
			}
			string text = (string)obj;
			object obj2;
			if (NestedException != null)
			{
				obj2 = NestedException.ToString();
			}
			else
			{
				obj2 = string.Empty;
			}
			string text2 = (string)obj2;
			object[] args = new object[4]
			{
				GetType(),
				(Message != null) ? Message : string.Empty,
				(text == null) ? string.Empty : text,
				(text2 == null) ? string.Empty : text2
			};
			string result = string.Format(formatString, args);
			GC.KeepAlive(this);
			return result;
		}
	}

	internal class ModuleUninitializer : Stack
	{
		/// <summary>
		/// The same lock guards both AddHandler and SingletonDomainUnload, so a push cannot run at
		/// the same time as the handler loop.
		/// </summary>
		private static object @lock;

		internal static ModuleUninitializer _ModuleUninitializer;

		[SecuritySafeCritical]
		internal void AddHandler(EventHandler handler)
		{
			bool lockTaken = false;
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
				RuntimeHelpers.PrepareConstrainedRegions();
				Monitor.Enter(@lock, ref lockTaken);
				// PrepareDelegate prepares the handler's code ahead of time, so it can later run
				// inside the constrained region at unload without needing preparation then.
				RuntimeHelpers.PrepareDelegate(handler);
				Push(handler);
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(@lock);
				}
			}
		}

		/// <summary>
		/// The static constructor assigns the lock before it creates the instance, so the lock
		/// already exists when any caller reaches AddHandler.
		/// </summary>
		[SecurityCritical]
		static ModuleUninitializer()
		{
			@lock = new object();
			_ModuleUninitializer = new ModuleUninitializer();
		}

		[SecuritySafeCritical]
		private ModuleUninitializer()
		{
			EventHandler value = SingletonDomainUnload;
			AppDomain.CurrentDomain.DomainUnload += value;
			// The same callback handles both domain unload and process exit.
			AppDomain.CurrentDomain.ProcessExit += value;
		}

		[PrePrepareMethod]
		[SecurityCritical]
		private void SingletonDomainUnload(object source, EventArgs arguments)
		{
			bool lockTaken = false;
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
				RuntimeHelpers.PrepareConstrainedRegions();
				Monitor.Enter(@lock, ref lockTaken);
				// Enumerating a Stack yields the newest entry first, so handlers run in reverse
				// order of registration. For example, if A and then B were added, B runs before A.
				// The lock is held for the whole loop, so a call to AddHandler from another thread
				// waits until every handler has run.
				foreach (EventHandler handler in this)
				{
					handler(source, arguments);
				}
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(@lock);
				}
			}
		}
	}
}
