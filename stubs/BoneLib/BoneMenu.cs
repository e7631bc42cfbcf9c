// Stand-in for BoneLib's BoneMenu (outside code, not served by a registry): pages and controls in
// memory, which the host's part finds by name.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BoneLib.BoneMenu
{
    public class Element(string name)
    {
        public readonly string Name = name;
    }

    public class Page(string name) : Element(name)
    {
        public static Page Root;
        public readonly List<Element> Elements = new();

        /// <summary>
        /// Color is ignored by all three Create methods in this stub, while BoneLib uses it to
        /// colour each element in the menu.
        /// </summary>
        public Page CreatePage(string name, Color color, int maxElements, bool createLink) => Add(new Page(name));

        public BoolElement CreateBool(string name, Color color, bool value, Action<bool> callback) => Add(new BoolElement(name, value, callback));

        public FloatElement CreateFloat(string name, Color color, float value, float step, float min, float max, Action<float> callback) => Add(new FloatElement(name, value, step, min, max, callback));

        private T Add<T>(T element) where T : Element
        {
            Elements.Add(element);
            return element;
        }
    }

    public class BoolElement(string name, bool value, Action<bool> callback) : Element(name)
    {
        public void Toggle() => callback(value = !value);
    }

    public class FloatElement(string name, float value, float step, float min, float max, Action<float> callback) : Element(name)
    {
        public void Increase() => callback(value = Math.Clamp(value + step, min, max));
    }
}
