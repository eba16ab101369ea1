/*
 * Sends strings between windows with WM_COPYDATA and lets a WPF element receive them through an
 * attached command. SendString packs UTF-16 text and a message number into a COPYDATASTRUCT.
 * Setting StringReceivedCommand on an element attaches a Hook that listens on the element's window
 * and hands each received string, with its number, to the command.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using CSM.Common.Extensions;
using Ralsavel.Diagnostics;

namespace CSM.Common.IPC
{
	public static class CopyData
	{		
		public static readonly DependencyProperty StringReceivedCommandProperty =
			DependencyProperty.RegisterAttached("StringReceivedCommand", typeof (ICommand), typeof (CopyData),
			                                    new UIPropertyMetadata(null, OnStringReceivedCommandChanged));

		/// <summary>
		/// Private attached property that holds the element's Hook, so the hook can be disposed
		/// when the command is cleared.
		/// </summary>
		private static readonly DependencyProperty HookProperty =
			DependencyProperty.RegisterAttached("Hook", typeof (Hook), typeof (CopyData), new UIPropertyMetadata(null));

		public static ICommand GetStringReceivedCommand(DependencyObject d)
		{
			return (ICommand) d.GetValue(StringReceivedCommandProperty);
		}

		public static void SetStringReceivedCommand(DependencyObject d, ICommand command)
		{
			d.SetValue(StringReceivedCommandProperty, command);
		}

		public static void SendString(IntPtr windowHandle, int message, string str)
		{			
			var data = Marshal.StringToCoTaskMemUni(str);
			try
			{
				var copyData = new NativeMethods.COPYDATASTRUCT
					{
						dwData = new IntPtr(message),
						cbData = str.Length*2,
						lpData = data
					};
				NativeMethods.SendMessage(windowHandle, NativeMethods.WM_COPYDATA, IntPtr.Zero, ref copyData);
			}
			finally
			{
				// The buffer is freed once SendMessage returns, so a receiver must copy the text
				// while it handles the message, as ReceiveString does.
				Marshal.FreeCoTaskMem(data);
			}
		}

		public static void SendString(IntPtr windowHandle, string str)
		{
			SendString(windowHandle, 0, str);
		}

		public static string ReceiveString(IntPtr dataPtr, out int message)
		{
			var data = new NativeMethods.COPYDATASTRUCT(dataPtr);
			message = ((IntPtr)data.dwData).ToInt32();
			Trace.Assert(data.cbData%2 == 0);
			// Halving the byte count gives the character count, so 6 bytes read back as "abc".
			return Marshal.PtrToStringUni(data.lpData, data.cbData/2);
		}

		public static string ReceiveString(IntPtr dataPtr)
		{
			int message;
			return ReceiveString(dataPtr, out message);
		}

		private static void OnStringReceivedCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{			
			if (e.NewValue == null)
			{
				var hook = (Hook) d.GetValue(HookProperty);
				hook.SafeDispose();				
				return;
			}

			// Replacing one command with another keeps the existing hook, which reads the command
			// afresh for each message.
			if (e.OldValue != null)
			{
				// window already hooked
				return;
			}
		    d.SetValue(HookProperty, new Hook((FrameworkElement)d));
		}

		public class StringReceivedCommandArgs
		{
			public int Message;
			public string Data;
		}

		private class Hook : IDisposable
		{
			private readonly FrameworkElement _element;
			private bool _elementLoaded;
			private Window _window;
			
			public Hook(FrameworkElement element)
			{
				_element = element;

				// Until the element is in a window there is nothing to hook, so hooking waits for
				// Loaded.
				var window = Window.GetWindow(_element);
				if (window == null)
				{
					Trace.Assert(!_element.IsLoaded);
					_element.Loaded += OnElementLoaded;
				}
				else
				{
					_elementLoaded = true;
					AddHook();
				}
			}

			/// <summary>
			/// Undoes whichever step is active: the pending Loaded subscription or the window hook.
			/// </summary>
			public void Dispose()
			{
				if (!_elementLoaded)
				{
					_element.Loaded -= OnElementLoaded;
				}
				if (_window != null)
				{
					_window.RemoveHook(WndProc);
				}
			}

			private void AddHook()
			{
				_window = Window.GetWindow(_element);
				Trace.Assert(_window != null);
				_window.AddHook(WndProc);
			}

			private void OnElementLoaded(object sender, RoutedEventArgs e)
			{
				_element.Loaded -= OnElementLoaded;
				_elementLoaded = true;
				AddHook();
			}

			private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
			{								
				if (msg == NativeMethods.WM_COPYDATA && _element != null)
				{
				    var args = new StringReceivedCommandArgs();
					args.Data = ReceiveString(lParam, out args.Message);							
					var command = GetStringReceivedCommand(_element);
					if (command.CanExecute(args))
					{
						command.Execute(args);
					}
				}
				// handled stays false and zero is returned, so the message still reaches other
				// handlers.
				return IntPtr.Zero;
			}
		}
	}
}
