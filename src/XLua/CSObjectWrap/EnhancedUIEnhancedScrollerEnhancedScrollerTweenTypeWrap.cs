/*
 * Makes the scroller's TweenType enum usable from Lua through xLua. __Register must run once per
 * Lua state, on the translator found for that state. It first gives enum instances an object
 * metatable with no members. It then fills the class table with one named entry per enum value,
 * plus a __CastFrom function. __CastFrom reads the value at Lua stack slot 1 and pushes back the
 * matching TweenType. It accepts either an integer or one of the registered member names, and
 * raises a Lua error for anything else.
 */
using System;
using XLua;
using LuaAPI = XLua.LuaDLL.Lua;
using RealStatePtr = System.IntPtr;
using LuaCSFunction = XLua.LuaDLL.lua_CSFunction;
namespace XLua.CSObjectWrap
{
    public class EnhancedUIEnhancedScrollerEnhancedScrollerTweenTypeWrap
    {
        /// <summary>
        /// Relative stack index of the class table while the tables opened by BeginClassRegister
        /// are on the Lua stack. Every RegisterObject and RegisterFunc call below writes through
        /// this offset. Pushing anything onto the stack between the begin and end calls would move
        /// the table, and later entries would land in the wrong place.
        /// </summary>
        private const int ClassIndex = -4;

        /// <summary>
        /// The two registration phases must stay in this order and each Begin must be paired with
        /// its End. Each Begin leaves tables on the Lua stack that only its matching End consumes,
        /// so a missing or reordered call would leave the stack unbalanced for the next
        /// registration.
        /// </summary>
        public static void __Register(RealStatePtr L)
        {
            // Each Lua state has its own translator, so it is looked up from L rather than stored
            // in the class. It is passed to every Utils call and used again inside __CastFrom.
            ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
            System.Type enumType = typeof(EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType);
            // The zero counts here, together with the null member slots passed to
            // EndObjectRegister, give enum values a metatable for identity and comparison but no
            // Lua-visible methods, getters or setters.
            Utils.BeginObjectRegister(enumType, L, translator, 0, 0, 0, 0, -1);
            Utils.EndObjectRegister(enumType, L, translator, null, null, null, null, null);

            // The field-count hint of 34 is 33 enum entries registered below plus the one
            // __CastFrom function. Adding or removing an entry changes that total.
            Utils.BeginClassRegister(enumType, L, null, 34, 0, 0);
            // Each string is the exact key Lua code reads, as in TweenType.linear. The string must
            // stay identical to the C# member name, because __CastFrom matches incoming strings
            // against the same spellings. A new enum member needs an entry here and a branch in
            // __CastFrom.
            Utils.RegisterObject(L, translator, ClassIndex, "immediate", EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType.immediate);
            Utils.RegisterObject(L, translator, ClassIndex, "linear", EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType.linear);
            Utils.RegisterObject(L, translator, ClassIndex, "spring", EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType.spring);
            Utils.RegisterObject(L, translator, ClassIndex, "easeInQuad", EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType.easeInQuad);
            Utils.RegisterObject(L, translator, ClassIndex, "easeOutQuad", EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType.easeOutQuad);
            Utils.RegisterObject(L, translator, ClassIndex, "easeInOutQuad", EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType.easeInOutQuad);
            Utils.RegisterObject(L, translator, ClassIndex, "easeInCubic", EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType.easeInCubic);
            Utils.RegisterObject(L, translator, ClassIndex, "easeOutCubic", EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType.easeOutCubic);
            Utils.RegisterObject(L, translator, ClassIndex, "easeInOutCubic", EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType.easeInOutCubic);
            Utils.RegisterObject(L, translator, ClassIndex, "easeInQuart", EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType.easeInQuart);
            Utils.RegisterObject(L, translator, ClassIndex, "easeOutQuart", EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType.easeOutQuart);
            Utils.RegisterObject(L, translator, ClassIndex, "easeInOutQuart", EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType.easeInOutQuart);
            Utils.RegisterObject(L, translator, ClassIndex, "easeInQuint", EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType.easeInQuint);
            Utils.RegisterObject(L, translator, ClassIndex, "easeOutQuint", EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType.easeOutQuint);
            Utils.RegisterObject(L, translator, ClassIndex, "easeInOutQuint", EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType.easeInOutQuint);
            Utils.RegisterObject(L, translator, ClassIndex, "easeInSine", EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType.easeInSine);
            Utils.RegisterObject(L, translator, ClassIndex, "easeOutSine", EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType.easeOutSine);
            Utils.RegisterObject(L, translator, ClassIndex, "easeInOutSine", EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType.easeInOutSine);
            Utils.RegisterObject(L, translator, ClassIndex, "easeInExpo", EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType.easeInExpo);
            Utils.RegisterObject(L, translator, ClassIndex, "easeOutExpo", EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType.easeOutExpo);
            Utils.RegisterObject(L, translator, ClassIndex, "easeInOutExpo", EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType.easeInOutExpo);
            Utils.RegisterObject(L, translator, ClassIndex, "easeInCirc", EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType.easeInCirc);
            Utils.RegisterObject(L, translator, ClassIndex, "easeOutCirc", EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType.easeOutCirc);
            Utils.RegisterObject(L, translator, ClassIndex, "easeInOutCirc", EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType.easeInOutCirc);
            Utils.RegisterObject(L, translator, ClassIndex, "easeInBounce", EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType.easeInBounce);
            Utils.RegisterObject(L, translator, ClassIndex, "easeOutBounce", EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType.easeOutBounce);
            Utils.RegisterObject(L, translator, ClassIndex, "easeInOutBounce", EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType.easeInOutBounce);
            Utils.RegisterObject(L, translator, ClassIndex, "easeInBack", EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType.easeInBack);
            Utils.RegisterObject(L, translator, ClassIndex, "easeOutBack", EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType.easeOutBack);
            Utils.RegisterObject(L, translator, ClassIndex, "easeInOutBack", EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType.easeInOutBack);
            Utils.RegisterObject(L, translator, ClassIndex, "easeInElastic", EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType.easeInElastic);
            Utils.RegisterObject(L, translator, ClassIndex, "easeOutElastic", EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType.easeOutElastic);
            Utils.RegisterObject(L, translator, ClassIndex, "easeInOutElastic", EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType.easeInOutElastic);
            // Exposes the conversion routine on the class table, so Lua code can turn a stored
            // number or name into a TweenType, for example when it reads a setting from data.
            Utils.RegisterFunc(L, ClassIndex, "__CastFrom", __CastFrom);
            // Closes the class registration and consumes the tables left on the stack by
            // BeginClassRegister. ClassIndex is no longer meaningful after this call.
            Utils.EndClassRegister(enumType, L, translator);
        }
        /// <summary>
        /// The callback attribute lets this static method be handed to native Lua as a C function
        /// under ahead-of-time compilation. It returns the number of values it pushes, which is one
        /// on success. Only argument 1 is examined; any further arguments are ignored.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static int __CastFrom(RealStatePtr L)
        {
            ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
            // The branch taken depends only on the Lua type of argument 1. A number, or a string
            // that matches a member name, produces a result. Every other type falls through to the
            // final error branch, including nil, a table, a boolean, or a TweenType value that is
            // already converted.
            var type = LuaAPI.lua_type(L, 1);
            if (type == LuaTypes.LUA_TNUMBER)
            {
                // The integer is cast straight to TweenType with no range check. Casting in C#
                // does not validate, so passing 1000 pushes a TweenType whose numeric value is
                // 1000, even though no named member has that value. Passing the underlying value
                // of a declared member yields that member.
                translator.PushEnhancedUIEnhancedScrollerEnhancedScrollerTweenType(L, (EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType)LuaAPI.xlua_tointeger(L, 1));
            }
            else if(type == LuaTypes.LUA_TSTRING)
            {
                // The string is tested against each member name in declaration order, and the
                // first exact match is pushed. A name near the end, such as "easeInOutElastic",
                // therefore goes through all 33 comparisons. The order does not affect the result
                // because the names are distinct.
                if (LuaAPI.xlua_is_eq_str(L, 1, "immediate"))
                {
                    // Each branch pushes the value through the translator's dedicated push method
                    // for this enum type. That gives Lua the same kind of value it gets from
                    // reading the registered class-table entries, so values compare consistently.
                    translator.PushEnhancedUIEnhancedScrollerEnhancedScrollerTweenType(L, EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType.immediate);
                }
                else if (LuaAPI.xlua_is_eq_str(L, 1, "linear"))
                {
                    translator.PushEnhancedUIEnhancedScrollerEnhancedScrollerTweenType(L, EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType.linear);
                }
                else if (LuaAPI.xlua_is_eq_str(L, 1, "spring"))
                {
                    translator.PushEnhancedUIEnhancedScrollerEnhancedScrollerTweenType(L, EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType.spring);
                }
                else if (LuaAPI.xlua_is_eq_str(L, 1, "easeInQuad"))
                {
                    translator.PushEnhancedUIEnhancedScrollerEnhancedScrollerTweenType(L, EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType.easeInQuad);
                }
                else if (LuaAPI.xlua_is_eq_str(L, 1, "easeOutQuad"))
                {
                    translator.PushEnhancedUIEnhancedScrollerEnhancedScrollerTweenType(L, EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType.easeOutQuad);
                }
                else if (LuaAPI.xlua_is_eq_str(L, 1, "easeInOutQuad"))
                {
                    translator.PushEnhancedUIEnhancedScrollerEnhancedScrollerTweenType(L, EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType.easeInOutQuad);
                }
                else if (LuaAPI.xlua_is_eq_str(L, 1, "easeInCubic"))
                {
                    translator.PushEnhancedUIEnhancedScrollerEnhancedScrollerTweenType(L, EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType.easeInCubic);
                }
                else if (LuaAPI.xlua_is_eq_str(L, 1, "easeOutCubic"))
                {
                    translator.PushEnhancedUIEnhancedScrollerEnhancedScrollerTweenType(L, EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType.easeOutCubic);
                }
                else if (LuaAPI.xlua_is_eq_str(L, 1, "easeInOutCubic"))
                {
                    translator.PushEnhancedUIEnhancedScrollerEnhancedScrollerTweenType(L, EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType.easeInOutCubic);
                }
                else if (LuaAPI.xlua_is_eq_str(L, 1, "easeInQuart"))
                {
                    translator.PushEnhancedUIEnhancedScrollerEnhancedScrollerTweenType(L, EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType.easeInQuart);
                }
                else if (LuaAPI.xlua_is_eq_str(L, 1, "easeOutQuart"))
                {
                    translator.PushEnhancedUIEnhancedScrollerEnhancedScrollerTweenType(L, EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType.easeOutQuart);
                }
                else if (LuaAPI.xlua_is_eq_str(L, 1, "easeInOutQuart"))
                {
                    translator.PushEnhancedUIEnhancedScrollerEnhancedScrollerTweenType(L, EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType.easeInOutQuart);
                }
                else if (LuaAPI.xlua_is_eq_str(L, 1, "easeInQuint"))
                {
                    translator.PushEnhancedUIEnhancedScrollerEnhancedScrollerTweenType(L, EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType.easeInQuint);
                }
                else if (LuaAPI.xlua_is_eq_str(L, 1, "easeOutQuint"))
                {
                    translator.PushEnhancedUIEnhancedScrollerEnhancedScrollerTweenType(L, EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType.easeOutQuint);
                }
                else if (LuaAPI.xlua_is_eq_str(L, 1, "easeInOutQuint"))
                {
                    translator.PushEnhancedUIEnhancedScrollerEnhancedScrollerTweenType(L, EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType.easeInOutQuint);
                }
                else if (LuaAPI.xlua_is_eq_str(L, 1, "easeInSine"))
                {
                    translator.PushEnhancedUIEnhancedScrollerEnhancedScrollerTweenType(L, EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType.easeInSine);
                }
                else if (LuaAPI.xlua_is_eq_str(L, 1, "easeOutSine"))
                {
                    translator.PushEnhancedUIEnhancedScrollerEnhancedScrollerTweenType(L, EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType.easeOutSine);
                }
                else if (LuaAPI.xlua_is_eq_str(L, 1, "easeInOutSine"))
                {
                    translator.PushEnhancedUIEnhancedScrollerEnhancedScrollerTweenType(L, EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType.easeInOutSine);
                }
                else if (LuaAPI.xlua_is_eq_str(L, 1, "easeInExpo"))
                {
                    translator.PushEnhancedUIEnhancedScrollerEnhancedScrollerTweenType(L, EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType.easeInExpo);
                }
                else if (LuaAPI.xlua_is_eq_str(L, 1, "easeOutExpo"))
                {
                    translator.PushEnhancedUIEnhancedScrollerEnhancedScrollerTweenType(L, EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType.easeOutExpo);
                }
                else if (LuaAPI.xlua_is_eq_str(L, 1, "easeInOutExpo"))
                {
                    translator.PushEnhancedUIEnhancedScrollerEnhancedScrollerTweenType(L, EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType.easeInOutExpo);
                }
                else if (LuaAPI.xlua_is_eq_str(L, 1, "easeInCirc"))
                {
                    translator.PushEnhancedUIEnhancedScrollerEnhancedScrollerTweenType(L, EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType.easeInCirc);
                }
                else if (LuaAPI.xlua_is_eq_str(L, 1, "easeOutCirc"))
                {
                    translator.PushEnhancedUIEnhancedScrollerEnhancedScrollerTweenType(L, EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType.easeOutCirc);
                }
                else if (LuaAPI.xlua_is_eq_str(L, 1, "easeInOutCirc"))
                {
                    translator.PushEnhancedUIEnhancedScrollerEnhancedScrollerTweenType(L, EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType.easeInOutCirc);
                }
                else if (LuaAPI.xlua_is_eq_str(L, 1, "easeInBounce"))
                {
                    translator.PushEnhancedUIEnhancedScrollerEnhancedScrollerTweenType(L, EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType.easeInBounce);
                }
                else if (LuaAPI.xlua_is_eq_str(L, 1, "easeOutBounce"))
                {
                    translator.PushEnhancedUIEnhancedScrollerEnhancedScrollerTweenType(L, EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType.easeOutBounce);
                }
                else if (LuaAPI.xlua_is_eq_str(L, 1, "easeInOutBounce"))
                {
                    translator.PushEnhancedUIEnhancedScrollerEnhancedScrollerTweenType(L, EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType.easeInOutBounce);
                }
                else if (LuaAPI.xlua_is_eq_str(L, 1, "easeInBack"))
                {
                    translator.PushEnhancedUIEnhancedScrollerEnhancedScrollerTweenType(L, EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType.easeInBack);
                }
                else if (LuaAPI.xlua_is_eq_str(L, 1, "easeOutBack"))
                {
                    translator.PushEnhancedUIEnhancedScrollerEnhancedScrollerTweenType(L, EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType.easeOutBack);
                }
                else if (LuaAPI.xlua_is_eq_str(L, 1, "easeInOutBack"))
                {
                    translator.PushEnhancedUIEnhancedScrollerEnhancedScrollerTweenType(L, EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType.easeInOutBack);
                }
                else if (LuaAPI.xlua_is_eq_str(L, 1, "easeInElastic"))
                {
                    translator.PushEnhancedUIEnhancedScrollerEnhancedScrollerTweenType(L, EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType.easeInElastic);
                }
                else if (LuaAPI.xlua_is_eq_str(L, 1, "easeOutElastic"))
                {
                    translator.PushEnhancedUIEnhancedScrollerEnhancedScrollerTweenType(L, EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType.easeOutElastic);
                }
                else if (LuaAPI.xlua_is_eq_str(L, 1, "easeInOutElastic"))
                {
                    // Last named branch. If a member is appended to the enum, its comparison
                    // belongs after this one and before the final else, or the name will fall into
                    // the error below.
                    translator.PushEnhancedUIEnhancedScrollerEnhancedScrollerTweenType(L, EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType.easeInOutElastic);
                }
                else
                {
                    // Any string that matches none of the 33 names ends here with a Lua error
                    // rather than a default value. This includes a differently capitalised
                    // spelling such as "Linear", an empty string, and a numeric string such as
                    // "2", because the number branch only handles Lua numbers.
                    return LuaAPI.luaL_error(L, "invalid string for EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType!");
                }
            }
            else
            {
                // Reached for every non-number, non-string argument. The message appends the
                // LuaTypes value read above, which tells a Lua caller what kind of value was
                // actually passed.
                return LuaAPI.luaL_error(L, "invalid lua type for EnhancedUI.EnhancedScroller.EnhancedScroller.TweenType! Expect number or string, got + " + type);
            }
            // Both successful branches push exactly one value, the converted TweenType, so the
            // function reports one result to Lua.
            return 1;
        }
    }
}
