/*
 * Exception that Cjson catches to turn JSON read errors into default values. Its message
 * constructor also prints that message to the console, so every such error shows in console output
 * even when caught.
 */
using System;
using Console = System.Console;

namespace PelriRio.json
{
    /// <summary>
    /// This exception is used whenever the JSON parsing fails or an non existant member is requested
    /// </summary>
    public class JSONException : System.ApplicationException
    {
        public JSONException()
        {
        }

        public JSONException(string message) : base(message)
        {
            Console.WriteLine("JSONException=" + message);
        }

        public JSONException(string message, System.Exception inner) : base(message, inner)
        {
        }
    }
}
