/*
 * Wraps LitJson's JsonMapper so the promotion data classes can be written to JSON and read back
 * without throwing. ToObject first registers importers, once per process, that turn JSON ints or
 * quoted strings into bool, double and PromotResourceType values, and then parses. Any parse
 * exception is logged and reported through the success flag, and the result is left as default(T).
 * Enum lists are turned into strings of their numeric values, which is the form the request bodies
 * send.
 */
using LitJson;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;
namespace PromotSystem
{
    public class JsonCustom
    {


        public static string ToJson(object obj)
        {
            return JsonMapper.ToJson(obj);
        }
        /// <summary>
        /// Turns each enum value into its number as text and keeps the order, so values 2 and 4
        /// give ["2","4"]. An empty argument list gives an empty list.
        /// </summary>
        public static List<string> EnumIntToString(params PromotResourceType[] array)
        {
            List<string> outLists = new List<string>();
            outLists.Clear();
            for (int i = 0; i < array.Length; i++)
            {
                outLists.Add(((int)array[i]).ToString());
            }
            return outLists;
        }
        /// <summary>
        /// Same as the overload below, but the success flag is thrown away, so a failed parse shows
        /// only as default(T) and an error log.
        /// </summary>
        public static T ToObject<T>(string json)
        {
            bool successFlag = false;
            return ToObject<T>(json, ref successFlag);
        }
        public static T ToObject<T>(string json, ref bool successFlag)
        {
            bool success = true;
            // On failure item stays default(T), which is null for classes, so callers must check
            // the flag or the result.
            T item = default(T);
            try
            {
                // Importers must be in place before the first parse, and registering here means
                // callers need no separate setup call.
                RegisterCustomImporter();
                item = JsonMapper.ToObject<T>(json);
            }
            catch (Exception e)
            {
                PromotDebug.LogError("JsonTo " + typeof(T).ToString() + " Error:" + json + " -> Exception:" + e.Message);
                success = false;
            }
            successFlag = success;
            return item;
        }

        /// <summary>
        /// This is static, so registration happens once per process. The importers are registered
        /// on JsonMapper itself and so apply to every LitJson parse in the app.
        /// </summary>
        private static bool needRegisterCustomImporter = true;
        static void RegisterCustomImporter()
        {
            if (needRegisterCustomImporter)
            {
                JsonMapper.RegisterImporter<int, bool>(ImporterFunc_Bool);
                JsonMapper.RegisterImporter<string, bool>(ImporterFunc_Bool);
                JsonMapper.RegisterImporter<string, double>(ImporterFunc_Float);


                JsonMapper.RegisterImporter<int, PromotResourceType>(ImporterFunc_PromotResourceType);
                JsonMapper.RegisterImporter<string, PromotResourceType>(ImporterFunc_PromotResourceType);
                needRegisterCustomImporter = false;
            }
        }
        /// <summary>
        /// Strips quotes, parses an integer and passes it to the int overload, so "1" becomes true.
        /// Empty, null or unparsable text counts as 0 and becomes false, and the unparsable case is
        /// also logged.
        /// </summary>
        private static bool ImporterFunc_Bool(string input)
        {
            int value = 0;
            if (!string.IsNullOrEmpty(input))
            {
                input = input.Replace("\"", "");
                try
                {
                    value = int.Parse(input);
                }
                catch (Exception e)
                {
                    PromotDebug.LogError(string.Format("String ({0}) To Bool, Except:{1}", input, e.Message));
                }
            }
            return ImporterFunc_Bool(value);
        }
        private static bool ImporterFunc_Bool(int input)
        {
            // Only exactly 1 is true; 0, 2 and -1 are all false.
            return input == 1;
        }
        /// <summary>
        /// Empty or null text gives 0. Text that double.Parse rejects is logged and also gives 0.
        /// </summary>
        private static double ImporterFunc_Float(string input)
        {
            double value = 0;
            if (!string.IsNullOrEmpty(input))
            {
                input = input.Replace("\"", "");
                try
                {
                    value = double.Parse(input);
                }
                catch (Exception e)
                {
                    PromotDebug.LogError(string.Format("String ({0}) To double, Except:{1}", input, e.Message));

                }
            }
            return value;
        }

        /// <summary>
        /// Quotes are removed and the number is parsed. An empty or unparsable string falls through
        /// as 0 and is then checked like any other int.
        /// </summary>
        private static PromotResourceType ImporterFunc_PromotResourceType(string input)
        {
            int value = 0;
            if (!string.IsNullOrEmpty(input))
            {
                input = input.Replace("\"", "");
                try
                {
                    value = int.Parse(input);
                }
                catch (Exception e)
                {
                    PromotDebug.LogError(string.Format("String ({0}) To PromotResourceType, Except:{1}", input, e.Message));
                }
            }
            return ImporterFunc_PromotResourceType(value);
        }
        private static PromotResourceType ImporterFunc_PromotResourceType(int input)
        {
            PromotResourceType type = (PromotResourceType)input;
            // An enum value with no named member prints as its digits, so a match means the number
            // is not a defined PromotResourceType. The throw is caught in ToObject and fails the
            // whole parse.
            if (type.ToString() == input.ToString())
            {
                throw new Exception("Error value " + input + " for PromotResourceType type");
            }
            return type;
        }

    }
}
