/*
 * Hands out two shared scratch lists, one of strings and one of floats, cleared on each request;
 * every caller gets the same instance, so contents last only until the next request.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SYDENOR
{
    public static class STemps
    {
        private static List<string> _temp_template_string_list = new List<string>();
        private static List<float> _temp_template_float_list = new List<float>();

        public static List<string> GetTemplate_StringList()
        {
            _temp_template_string_list.Clear();
            return _temp_template_string_list;
        }

        public static List<float> GetTemplate_FloatList()
        {
            _temp_template_float_list.Clear();
            return _temp_template_float_list;
        }
    }
}
