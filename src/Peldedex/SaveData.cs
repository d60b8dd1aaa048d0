/*
 * Keeps key-value data in four static dictionaries keyed by string, one each for ints, bools,
 * floats and strings. It saves them as one text file, Saves/data under Application.dataPath,
 * through FileAccessAssistant, which must be initialized first. Byte overloads turn a byte key
 * into its decimal text, so byte 5 and string "5" share a slot. WriteSaveData serialises all four
 * dictionaries, and LoadSaveData reads the file and merges it into memory, overwriting matching
 * keys and keeping the rest.
 */
using System.Collections.Generic;
using Peldedex.IO;
using UnityEngine.Events;

namespace Peldedex
{
    public static class SaveData
    {
        private static Dictionary<string, int> _intData = new Dictionary<string, int>();
        private static Dictionary<string, bool> _boolData = new Dictionary<string, bool>();
        private static Dictionary<string, float> _floatData = new Dictionary<string, float>();
        private static Dictionary<string, string> _stringData = new Dictionary<string, string>();

        private const string RAW_SAVE_DIRECTORY = "Saves";
        private const string SAVE_DIRECTORY = "/Saves/";
        private const string SAVE_FILE_NAME = "data";

        public static string GetString(string key)
        {
            // Missing keys give an empty string, while the numeric getters give -1 and GetBool
            // gives false, so a stored -1 or false looks the same as a missing key; the TryGet
            // methods tell them apart.
            return _stringData.ContainsKey(key) ? _stringData[key] : "";
        }

        public static string GetString(byte key)
        {
            return GetString(ConvertEnumToString(key));
        }

        public static void SetString(string key, string value)
        {
            // Each setter adds a new key or overwrites the old value, so setting an existing key
            // again does not throw.
            if (_stringData.ContainsKey(key))
            {
                _stringData[key] = value;
            }
            else
            {
                _stringData.Add(key, value);
            }
        }

        public static void SetString(byte key, string value)
        {
            SetString(ConvertEnumToString(key), value);
        }

        public static bool GetBool(string key)
        {
            return _boolData.ContainsKey(key) && _boolData[key];
        }

        public static bool GetBool(byte key)
        {
            return GetBool(ConvertEnumToString(key));
        }

        public static bool TryGetBool(string key, out bool result)
        {
            // result is false when the key is missing; the int and float versions use -1.
            result = false;

            if (_boolData.ContainsKey(key))
            {
                result = _boolData[key];
                return true;
            }

            return false;
        }

        public static bool TryGetBool(byte key, out bool result)
        {
            return TryGetBool(ConvertEnumToString(key), out result);
        }

        public static void SetBool(string key, bool value)
        {
            if (_boolData.ContainsKey(key))
            {
                _boolData[key] = value;
            }
            else
            {
                _boolData.Add(key, value);
            }
        }

        public static void SetBool(byte key, bool value)
        {
            SetBool(ConvertEnumToString(key), value);
        }

        public static float GetFloat(string key)
        {
            return _floatData.ContainsKey(key) ? _floatData[key] : -1;
        }

        public static bool TryGetFloat(byte key, out float result)
        {
            return TryGetFloat(ConvertEnumToString(key), out result);
        }

        public static bool TryGetFloat(string key, out float result)
        {
            result = -1;

            if (_floatData.ContainsKey(key))
            {
                result = _floatData[key];
                return true;
            }

            return false;
        }

        public static float GetFloat(byte key)
        {
            return GetFloat(ConvertEnumToString(key));
        }

        public static void SetFloat(string key, float value)
        {
            if (_floatData.ContainsKey(key))
            {
                _floatData[key] = value;
            }
            else
            {
                _floatData.Add(key, value);
            }
        }

        public static void SetFloat(byte key, float value)
        {
            SetFloat(ConvertEnumToString(key), value);
        }

        public static int GetInt(string key)
        {
            return _intData.ContainsKey(key) ? _intData[key] : -1;
        }

        public static int GetInt(byte key)
        {
            return GetInt(ConvertEnumToString(key));
        }

        public static bool TryGetInt(string key, out int result)
        {
            result = -1;

            if (_intData.ContainsKey(key))
            {
                result = _intData[key];
                return true;
            }

            return false;
        }

        public static bool TryGetInt(byte key, out int result)
        {
            return TryGetInt(ConvertEnumToString(key), out result);
        }

        public static void SetInt(string key, int value)
        {
            if (_intData.ContainsKey(key))
            {
                _intData[key] = value;
            }
            else
            {
                _intData.Add(key, value);
            }
        }

        public static void SetInt(byte key, int value)
        {
            SetInt(ConvertEnumToString(key), value);
        }

        public static string ConvertEnumToString(byte value)
        {
            // A fixed culture keeps the key text the same on every machine; byte 12 becomes "12".
            return value.ToString(FileAccessAssistant.DefaultCultureInfo);
        }

        public static void ClearData()
        {
            _intData.Clear();
            _boolData.Clear();
            _floatData.Clear();
            _stringData.Clear();
            // Writing immediately empties the file on disk too, leaving four lines of "0>".
            WriteSaveData();
        }

        public static void WriteSaveData()
        {
            string directory = UnityEngine.Application.dataPath + SAVE_DIRECTORY;
            string data = "";

            // The order int, bool, float, string must match the line indexes read in
            // AssignKeyValueData.
            AddKeyValueData(_intData, ref data);
            AddKeyValueData(_boolData, ref data);
            AddKeyValueData(_floatData, ref data);
            AddKeyValueData(_stringData, ref data);

            FileAccessAssistant.Write(directory, SAVE_FILE_NAME, data);
        }

        public static void LoadSaveData()
        {
            // With FileAccess the callback runs before this returns; a missing file leaves the
            // dictionaries unchanged.
            FileAccessAssistant.Read(UnityEngine.Application.dataPath + SAVE_DIRECTORY, SAVE_FILE_NAME, AssignKeyValueData);
        }

        private static void AssignKeyValueData(bool success, string data)
        {
            if (!success)
                return;
            
            // The file ends with a line separator, so the split yields five parts and the empty
            // fifth is ignored; the first four are in write order.
            string[] masterData = data.Split(FileAccessAssistant.LINE_SEPARATOR);

            SeparateKeyValueData(ref _intData, masterData[0]);
            SeparateKeyValueData(ref _boolData, masterData[1]);
            SeparateKeyValueData(ref _floatData, masterData[2]);
            SeparateKeyValueData(ref _stringData, masterData[3]);
        }

        private static void SeparateKeyValueData<T>(ref Dictionary<string, T> dic, string data) where T : System.IConvertible
        {
            // Example: "2>3;7%gold;12%" splits into the count "2" and the pairs text, which splits
            // on '%' into "3;7", "gold;12" and a trailing empty part that the count-bounded loop
            // skips.
            string[] masterData = data.Split(FileAccessAssistant.IDENTIFIER_SEPARATOR);
            int dicLength = int.Parse(masterData[0]);
            string[] keyValues = masterData[1].Split(FileAccessAssistant.CLASS_SEPARATOR);

            for (int i = 0; i < dicLength; i++)
            {
                string[] kvData = keyValues[i].Split(FileAccessAssistant.VARIABLE_SEPARATOR);
                string key = kvData[0];
                // Parsing with the same fixed culture used for writing keeps floats such as 0.5
                // readable whatever the machine's culture; bools round-trip as "True" and "False".
                T value = (T)System.Convert.ChangeType(kvData[1], typeof(T), FileAccessAssistant.DefaultCultureInfo);

                // Loaded values overwrite keys already in memory; keys absent from the file are
                // left as they were.
                if (dic.ContainsKey(key))
                {
                    dic[key] = value;
                }
                else
                {
                    dic.Add(key, value);
                }
            }
        }

        private static void AddKeyValueData<T>(Dictionary<string, T> dic, ref string data) where T : System.IConvertible
        {
            // Each dictionary becomes one line: the count, '>', then key;value% for each entry,
            // and a newline, so ints {"3": 7, "gold": 12} give "2>3;7%gold;12%". Keys and string
            // values must contain none of the separator characters, or the line does not split
            // back into the same pairs.
            data += dic.Count.ToString();
            data += FileAccessAssistant.IDENTIFIER_SEPARATOR;
            
            foreach (var item in dic)
            {
                data += item.Key;
                data += FileAccessAssistant.VARIABLE_SEPARATOR;
                // The fixed culture writes floats with a dot, matching the parse in
                // SeparateKeyValueData.
                data += item.Value.ToString(FileAccessAssistant.DefaultCultureInfo);
                data += FileAccessAssistant.CLASS_SEPARATOR;
            }

            data += FileAccessAssistant.LINE_SEPARATOR;
        }
    }
}
