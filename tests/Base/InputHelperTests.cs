using System.Collections.Generic;
using com.telbeno.common.utils;
using UnityEngine;
using Xunit;

namespace Program.Tests.Base
{
    public class InputHelperTests
    {
        [Fact]
        public void RegisteredHandlerGetsKeyDownAndUpWithTheHeldModifiers()
        {
            var seen = new List<string>();
            InputHelper.Instance.register(KeyCode.Alpha1, (key, modifiers, type) => seen.Add(key + " " + modifiers + " " + type));
            InputHelper.Instance.register(KeyCode.Alpha2, (key, modifiers, type) => seen.Add("wrong key"));

            Input.PressKey(KeyCode.LeftShift);
            Input.PressKey(KeyCode.Alpha1);
            PlayerLoopDriver.Step();
            Input.ReleaseKey(KeyCode.Alpha1);
            PlayerLoopDriver.Step();
            // Shift is released after Alpha1, so the KeyUp still reports Shift; this last step
            // must add nothing.
            Input.ReleaseKey(KeyCode.LeftShift);
            PlayerLoopDriver.Step();

            Assert.Equal(new[] { "Alpha1 Shift KeyDown", "Alpha1 Shift KeyUp" }, seen);
        }
    }
}
