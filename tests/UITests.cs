/*
 * Checks two UI helper components. ButtonPressEffect must attach only once per GameObject, keep
 * the most recently given callbacks and refuse a destroyed object. RawImageUVEffect must scroll
 * the RawImage's uvRect over frames and pass its colour through to the image.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace VELNOTIX.Tests
{
    public class UITests
    {
        [Fact]
        public void PointerDownAndUpCallTheLatestCallbacks()
        {
            var go = new GameObject("button");
            string calls = "";
            ButtonPressEffect first = ButtonPressEffect.AddButtonPressEffect(go, () => calls += "d", () => calls += "u");
            ButtonPressEffect second = ButtonPressEffect.AddButtonPressEffect(go, () => calls += "D", () => calls += "U");
            // A second Add on the same object returns the existing component instead of adding
            // another.
            Assert.Same(first, second);

            go.GetComponent<IPointerDownHandler>().OnPointerDown(new PointerEventData());
            go.GetComponent<IPointerUpHandler>().OnPointerUp(new PointerEventData());
            // Only the second pair of callbacks fires, so the later call replaced the first.
            Assert.Equal("DU", calls);

            Object.Destroy(go);
            Assert.Null(ButtonPressEffect.AddButtonPressEffect(go, null, null));
        }

        [Fact]
        public void RawImageUVMovesBySpeedOverTime()
        {
            var go = new GameObject("image");
            RawImageUVEffect effect = RawImageUVEffect.AddRawImageUVEffect(go, 50f, 0f);
            RawImage image = go.GetComponent<RawImage>();
            effect.SetCurUVRect(new Rect(0.25f, 0.5f, 1f, 1f));
            effect.SetColor(new Color(1f, 0f, 0f, 1f));
            // SetColor is applied to the RawImage immediately.
            Assert.Equal(0f, image.color.g);

            // The time and x baselines are read together after one frame, so only movement during
            // the next 20 frames is measured.
            PlayerLoop.RunFrame();
            float start = Time.time;
            float x = image.uvRect.x;
            Host.RunFrames(20);
            float elapsed = Time.time - start;

            // x advances by speed × 0.01 per second. For example, with 0.4 s elapsed at speed 50,
            // x grows by 0.2.
            Assert.Equal(x + 50f * 0.01f * elapsed, image.uvRect.x, 3);
            // A vertical speed of 0 leaves y unchanged, and the size is never changed.
            Assert.Equal(0.5f, image.uvRect.y);
            Assert.Equal(1f, image.uvRect.width);
            Object.Destroy(go);
        }
    }
}
