// Stand-in for the phone: the console program that starts the app's launcher activity on the Android stand-in and
// reads one command a line from stdin, printing what the phone shows after each (Phone.cs does the work):
//   screen                     the current activity, its shown views (id name, type, text, state), the open dialog
//                              with its buttons, items and views, new toasts and outgoing intents
//   tap ID | longtap ID        tap (or long-tap) the view with that Resource.Id name
//   tap ID X Y                 tap the view at X Y, pixels from its top left corner (e.g. a side of the sketch)
//   type ID TEXT               set the text of an EditText (the rest of the line, spaces kept); ID "-": the text
//                              box without id in the open dialog; a NumberPicker ID turns to the value TEXT
//   item ID N [CHILDID]        tap row N of a list (RecyclerView), or the view CHILDID in that row
//   scroll ID DX               drag a scroll view's content DX pixels (e.g. the phone-size rulers)
//   swipe ID left|right        a finger swipes across the view (e.g. the in-screen guide: left = next, right = back)
//   motion FILE                the phone's sensors replay FILE (as BRAVODEX_PHONE_DATA) from their next start
//   dialog positive|negative|neutral|N   press a button of the open dialog, or pick its item N
//   back                       the back key       wait MS   run the UI queue, timers and device streams for MS ms
//   draw ID FILE.png           render a view (e.g. an SKCanvasView) to a PNG file
//   quit
// After each command the UI queue's pending work runs. Settings, from the environment:
//   BRAVODEX_DATA        folder of the phone's app data: shared preferences and FilesDir (default: a temp folder)
//   BRAVODEX_PHONE_DATA  recording (CSV) the phone's accelerometer and gyroscope replay
//   BRAVODEX_MODULE_DATA recording the stand-in Bravodex module streams; BRAVODEX_MODULE_NAME, _ADDRESS, _SERIAL, _FW,
//                        _BATTERY, _RSSI describe it; BRAVODEX_BLUETOOTH=off turns the phone's Bluetooth off
//   BRAVODEX_LOCATION    the phone's location       BRAVODEX_WS_URL  base URL of the web service (stubs/WebService)
//   BRAVODEX_RES         the app's Resources folder (default: Resources beside this program)
//   BRAVODEX_LOG         set: the app's log lines go to stderr
// Start: dotnet run --project stubs/AndroidHost   (or: dotnet stubs/AndroidHost/bin/Debug/net10.0/AndroidHost.dll)
using System;

namespace AndroidHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var phone = new Phone();
            Console.WriteLine(phone.Start());
            string line;
            while (!phone.Quit && (line = Console.ReadLine()) != null)
            {
                if (Console.IsInputRedirected) Console.WriteLine("> " + line);
                string output = phone.Run(line);
                if (output.Length > 0) Console.WriteLine(output);
            }
            // the app's timers and threads end with the phone
            Environment.Exit(0);
            return 0;
        }
    }
}
