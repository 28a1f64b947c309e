// Stand-in for the game's servers: builds answers by member name, so a handler names only the
// members it sets and any answer type can be built the same way.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace Servers
{
    public static class Answers
    {
        // Nested messages whose presence the client reads as news (a reward, a set bonus, a match's
        // timings): left out unless a handler sets them.
        static readonly HashSet<string> Optional = new HashSet<string>
        {
            "challengeRewardItem", "setItemInfo", "deathMatchContext", "awakenBossInfo", "enemyGuildRankInfo",
            "guildRankReward", "userRankReward", "villagePos", "dcTicketInfo", "seasonRankReward", "dailyContext", "returnContext", "guildInfo", "guildMemberInfo",
        };

        /// <summary>
        /// A new message of type t: errorCode is OK (0), nested messages are there (empty), so the
        /// client can read their members, but for the Optional ones; lists stay empty.
        /// </summary>
        public static object Make(Type t)
        {
            return t == null ? null : Make(t, 0);
        }

        static object Make(Type t, int depth)
        {
            object o = Activator.CreateInstance(t);
            if (depth > 3) return o;
            foreach (FieldInfo f in t.GetFields(BindingFlags.Public | BindingFlags.Instance))
                if (f.GetValue(o) == null && IsMessage(f.FieldType) && f.FieldType != t && !Optional.Contains(f.Name))
                    f.SetValue(o, Make(f.FieldType, depth + 1));
            return o;
        }

        static bool IsMessage(Type t)
        {
            return t.IsClass && t != typeof(string) && !typeof(IEnumerable).IsAssignableFrom(t)
                && t.Namespace != null && t.Namespace.StartsWith("obritia");
        }

        /// <summary>A new T with the members of values (an anonymous object) set, converted to the members' types.</summary>
        public static T Msg<T>(object values = null)
        {
            return (T)Set(Make(typeof(T)), values);
        }

        /// <summary>Sets o's members named as values' properties; a member o lacks, or a null value, is skipped.</summary>
        public static object Set(object o, object values)
        {
            if (values == null) return o;
            foreach (PropertyInfo p in values.GetType().GetProperties())
            {
                FieldInfo f = o.GetType().GetField(p.Name);
                if (f == null || p.GetValue(values) == null) continue;
                try
                {
                    f.SetValue(o, Convert(p.GetValue(values), f.FieldType));
                }
                catch (Exception e) when (e is InvalidCastException || e is ArgumentException || e is FormatException || e is OverflowException)
                {
                    Console.WriteLine("servers: {0}.{1} left unset ({2})", o.GetType().Name, f.Name, e.Message);
                }
            }
            return o;
        }

        /// <summary>The member named so, or null.</summary>
        public static object Get(object o, string name)
        {
            return o?.GetType().GetField(name)?.GetValue(o);
        }

        /// <summary>
        /// Copies the request's members into same-named members of the answer (iid, csn, itemType, ...),
        /// and gives rest, restGold and restGem the account's currency as it is (nothing is spent).
        /// </summary>
        public static object Echo(object ans, object req, Account a)
        {
            if (a != null)
            {
                bool gem = Get(req, "useGem") is bool b && b;
                Set(ans, new { rest = Store.Rest(a, gem ? Store.Gem : Store.Gold), restGold = Store.Rest(a, Store.Gold), restGem = Store.Rest(a, Store.Gem) });
            }
            foreach (FieldInfo rf in req.GetType().GetFields())
            {
                FieldInfo af = ans.GetType().GetField(rf.Name);
                if (af != null && af.Name != "errorCode" && af.FieldType == rf.FieldType && !IsList(af.FieldType))
                    af.SetValue(ans, rf.GetValue(req));
            }
            return ans;
        }

        static bool IsList(Type t)
        {
            return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        }

        static object Convert(object v, Type to)
        {
            if (v == null || to.IsInstanceOfType(v)) return v;
            if (IsList(to))
            {
                var list = (IList)Activator.CreateInstance(to);
                foreach (object e in (IEnumerable)v) list.Add(Convert(e, to.GetGenericArguments()[0]));
                return list;
            }
            if (IsMessage(to)) return Set(Make(to), v);   // an anonymous object: the message's members by name
            if (to.IsEnum) return Enum.ToObject(to, System.Convert.ToInt64(v is Enum ? System.Convert.ToInt64(v) : v));
            if (to == typeof(string)) return v.ToString();
            if (v is string s && to != typeof(string)) return to.IsValueType ? Activator.CreateInstance(to) : null;
            return System.Convert.ChangeType(v is Enum ? System.Convert.ToInt64(v) : v, to);
        }
    }
}
