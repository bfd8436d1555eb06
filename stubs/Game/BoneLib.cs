// A plain stand-in for the parts of BoneLib (hooks, the player, BoneMenu) that the Fling mod
// calls; BoneLib cannot be had here. The host raises the hook, sets up the player and presses the
// menu elements that the mod created.
using System;
using System.Collections.Generic;
using BoneLib.BoneMenu.Elements;
using SLZ.Interaction;

namespace BoneLib
{
    public class LevelInfo
    {
    }

    public static class Hooking
    {
        /// <summary>Raised by the host once a level is loaded.</summary>
        public static Action<LevelInfo> OnLevelInitialized;
    }

    public static class Player
    {
        public static PhysicsRig physicsRig = new PhysicsRig();
        public static RigManager rigManager = new RigManager();
    }
}

namespace BoneLib.BoneMenu
{
    public static class MenuManager
    {
        /// <summary>Every page created, in order, for the host to find elements in.</summary>
        public static readonly List<MenuCategory> Categories = new List<MenuCategory>();

        public static MenuCategory CreateCategory(string name, string color)
        {
            var category = new MenuCategory(name, color);
            Categories.Add(category);
            return category;
        }
    }
}

namespace BoneLib.BoneMenu.Elements
{
    public abstract class MenuElement
    {
        protected MenuElement(string name, string color)
        {
            Name = name;
            Color = color;
        }

        public string Name { get; }
        public string Color { get; }
    }

    /// <summary>A page of elements; a sub panel is a page inside a page.</summary>
    public class MenuCategory : MenuElement
    {
        public MenuCategory(string name, string color) : base(name, color)
        {
        }

        public List<MenuElement> Elements { get; } = new List<MenuElement>();

        public BoolElement CreateBoolElement(string name, string color, bool startValue, Action<bool> callback) =>
            Add(new BoolElement(name, color, startValue, callback));

        public FloatElement CreateFloatElement(string name, string color, float startValue, float increment,
            float minValue, float maxValue, Action<float> callback) =>
            Add(new FloatElement(name, color, startValue, increment, minValue, maxValue, callback));

        public SubPanelElement CreateSubPanel(string name, string color) => Add(new SubPanelElement(name, color));

        private T Add<T>(T element) where T : MenuElement
        {
            Elements.Add(element);
            return element;
        }
    }

    public class SubPanelElement : MenuCategory
    {
        public SubPanelElement(string name, string color) : base(name, color)
        {
        }
    }

    public class BoolElement : MenuElement
    {
        private readonly Action<bool> _callback;

        public BoolElement(string name, string color, bool value, Action<bool> callback) : base(name, color)
        {
            Value = value;
            _callback = callback;
        }

        public bool Value { get; private set; }

        /// <summary>Flips the value and calls back with it.</summary>
        public void Press()
        {
            Value = !Value;
            _callback(Value);
        }
    }

    public class FloatElement : MenuElement
    {
        private readonly float _increment, _min, _max;
        private readonly Action<float> _callback;

        public FloatElement(string name, string color, float value, float increment, float min, float max,
            Action<float> callback) : base(name, color)
        {
            Value = value;
            (_increment, _min, _max, _callback) = (increment, min, max, callback);
        }

        public float Value { get; private set; }

        /// <summary>Steps the value up or down by the increment, within the minimum and maximum, and calls back.</summary>
        public void Press(bool up)
        {
            Value = Math.Clamp(Value + (up ? _increment : -_increment), _min, _max);
            _callback(Value);
        }
    }
}
