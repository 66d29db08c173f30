// The phone stand-in's console: --server HOST:PORT [--camera IMAGE], then commands on stdin.
using System;
using System.Linq;
using System.Threading;
using Xamarin.Forms;

namespace JalreRex.Device
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			string server = null, camera = null;
			for (int i = 0; i + 1 < args.Length; i += 2)
			{
				if (args[i] == "--server") server = args[i + 1];
				else if (args[i] == "--camera") camera = args[i + 1];
			}

			var phone = new Phone();
			phone.Shown += line => Console.WriteLine("* " + line);
			phone.Start(server, camera);
			var last = "";
			Action print = () =>
			{
				var screen = phone.Screen();
				if (screen != last)
					Console.Write(screen);
				last = screen;
			};
			print();
			Console.WriteLine("commands: tap N, type N TEXT, toggle N, swipe left|right, draw X1 Y1 X2 Y2, back, answer BUTTON, camera IMAGE, pick [IMAGE], wait SECONDS, screen, quit");

			string line;
			while ((line = Console.ReadLine()) != null)
			{
				var parts = line.Trim().Split(new[] { ' ' }, 3);
				try
				{
					switch (parts[0])
					{
						case "tap": phone.Tap(int.Parse(parts[1])); break;
						case "type": phone.Type(int.Parse(parts[1]), parts.Length > 2 ? parts[2] : ""); break;
						case "toggle": phone.Toggle(int.Parse(parts[1])); break;
						case "swipe": phone.Swipe(parts[1] == "left" ? SwipeDirection.Left : SwipeDirection.Right); break;
						case "draw":
							var at = line.Trim().Split(' ').Skip(1).Select(v => float.Parse(v, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
							phone.Draw(at[0], at[1], at[2], at[3]);
							break;
						case "back": phone.Back(); break;
						case "answer": if (!phone.Answer(string.Join(" ", parts.Skip(1)))) Console.WriteLine("no such button"); break;
						case "camera": phone.Camera(parts[1]); break;
						case "pick": phone.Pick(parts.Length > 1 ? parts[1] : null); break;
						case "wait": Thread.Sleep(TimeSpan.FromSeconds(double.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture))); phone.Settle(); break;
						case "screen": last = ""; break;
						case "quit": return 0;
						case "": break;
						default: Console.WriteLine("unknown command"); break;
					}
				}
				catch (Exception ex)
				{
					Console.WriteLine("! " + ex.Message);
				}
				print();
			}
			return 0;
		}
	}
}
