/*
 * Turns a JSON string into an object of type T through Newtonsoft.Json. Problems are logged
 * instead of thrown. A flag reports whether a usable result came back.
 */
using Newtonsoft.Json;
using System;

namespace TabCommon.Helper
{
    public class JsonHelper
    {

        public static T ConvertAndValidate<T>(string jsonString) where T : new () {
            // Discards the success flag for callers that only want the object.
            return ConvertAndValidate<T>(jsonString, out _);
        }

        public static T ConvertAndValidate<T>(string jsonString, out bool boSuccess) where T : new()
        {
            T arrResult = new T();
            boSuccess = true;
            try
            {
                // empty json
                if (jsonString == string.Empty || jsonString == null)
                {
                    Log.Error("empty json ");
                    boSuccess = false;
                    return arrResult;
                }

                // The literal "[]" counts as no data: the freshly constructed T comes back with
                // the flag false, so callers still get a non-null object. Only this exact text
                // matches; "[ ]" goes on to the deserializer.
                if (jsonString != "[]")
                {
                    arrResult = JsonConvert.DeserializeObject<T>(jsonString);
                    // A JSON text of null makes Newtonsoft return null. This is logged, but the
                    // flag stays true and null is returned.
                    if (arrResult == null)
                    {
                        Log.Error("Request returned null -> " + jsonString);
                    }

                    return arrResult;
                }

                boSuccess = false;
                return arrResult;
            }
            catch (Exception e)
            {
                // Malformed JSON or a type mismatch lands here. The caller gets the T built before
                // the try, with the flag false.
                Log.Exception(e);
                if (arrResult == null)
                {
                    Log.Exception(e);
                    Log.Error("Request returned null -> " + jsonString);
                }

                boSuccess = false;
                return arrResult;
            }
        }
    }
}
