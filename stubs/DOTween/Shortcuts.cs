// Stand-in of the DOTween plug-in's shortcuts (DG.Tweening): the DO... extension methods on engine and UI types.
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        internal static Vector3 Lerp(Vector3 a, Vector3 b, float p) => a + (b - a) * p;

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration)
        {
            return DOTween.Add(new Tweener(target, duration, () =>
            {
                Vector3 from = target.localPosition;
                return p => target.localPosition = Lerp(from, endValue, p);
            }));
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return DOTween.Add(new Tweener(target, duration, () =>
            {
                Vector3 from = target.localScale;
                return p => target.localScale = Lerp(from, endValue, p);
            }));
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        // Fast: each Euler angle takes the short way to its end value. LocalAxisAdd: the angles are added about the object's own axes.
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return DOTween.Add(new Tweener(target, duration, () =>
            {
                Quaternion from = target.rotation;
                if (mode == RotateMode.LocalAxisAdd)
                {
                    return p => target.rotation = from * Quaternion.Euler(endValue * p);
                }
                Vector3 start = from.eulerAngles;
                Vector3 change = new Vector3(Short(endValue.x - start.x), Short(endValue.y - start.y), Short(endValue.z - start.z));
                return p => target.rotation = Quaternion.Euler(start + change * p);
            }));
        }

        private static float Short(float angle)
        {
            angle %= 360f;
            return angle > 180f ? angle - 360f : angle < -180f ? angle + 360f : angle;
        }

        // Moves by 'byValue' adding only its own change each update, so several such tweens on one object add up.
        public static Tweener DOBlendableLocalMoveBy(this Transform target, Vector3 byValue, float duration)
        {
            return DOTween.Add(new Tweener(target, duration, () =>
            {
                float done = 0f;
                return p =>
                {
                    target.localPosition += byValue * (p - done);
                    done = p;
                };
            }));
        }
    }

    public static class DOTweenModuleUI
    {
        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            return DOTween.Add(new Tweener(target, duration, () =>
            {
                float from = target.color.a;
                return p =>
                {
                    Color c = target.color;
                    c.a = from + (endValue - from) * p;
                    target.color = c;
                };
            }));
        }

        public static Tweener DOColor(this Graphic target, Color endValue, float duration)
        {
            return DOTween.Add(new Tweener(target, duration, () =>
            {
                Color from = target.color;
                return p => target.color = from + (endValue - from) * p;
            }));
        }

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return DOTween.Add(new Tweener(target, duration, () =>
            {
                float from = target.alpha;
                return p => target.alpha = from + (endValue - from) * p;
            }));
        }

        // Types the end text over the start text: the first part of the end text, then the rest of the start text.
        public static Tweener DOText(this Text target, string endValue, float duration)
        {
            return DOTween.Add(new Tweener(target, duration, () =>
            {
                string from = target.text ?? "";
                string end = endValue ?? "";
                return p =>
                {
                    int n = (int)System.Math.Round(p * end.Length);
                    target.text = end.Substring(0, n) + (from.Length > n ? from.Substring(n) : "");
                };
            }));
        }
    }
}
