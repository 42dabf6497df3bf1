// Stands in for xLua's generated pusher: hands TweenType values to Lua through the translator (one Lua value per enum value).
using System;

namespace XLua
{
    public static class WrapPusher
    {
        public static void PushEnhancedUIEnhancedScrollerEnhancedScrollerTweenType(this ObjectTranslator translator, IntPtr L, EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType v)
        {
            translator.PushAny(L, v);
        }
    }
}
