/*
 * Static helpers for Unity scenes and for strings and paths. The creation methods spawn an object
 * from a prefab, from nothing or from a primitive. They parent it without keeping its world
 * placement and reset its local position, rotation and scale, and the transform extensions do the
 * same reset on objects that already exist. GetOrCreateUI and DisableTailUIs reuse UI clones held
 * in an array the caller owns. The string helpers check or rewrite file and folder names, and
 * NewFileName, NewFileName01 and NewFilePath use ValidFileName and SlashDirectory to pick a path
 * that does not exist yet on disk.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public static class CommonUtils
{
    /// <summary>
    /// 在一个父节点下创建一个游戏对象，并返回该游戏对象，
    /// </summary>
    /// <param name="res">可以是一个预设(应该为UGUI的Prefab)</param>
    /// <param name="name">创建对象的名称</param>
    /// <param name="parent">新对象的父节点</param>
    /// <returns>新创建的对象</returns>
    public static GameObject CreateGameObject(GameObject res, string name, Transform parent)
    {
        GameObject go;

        if (null != res)
        {
            go = GameObject.Instantiate(res) as GameObject;
            go.name = name;
            // With worldPositionStays false the clone keeps its local values, so the resets below
            // put it at the parent's origin. A null parent leaves it at the scene root with its
            // own layer.
            go.transform.SetParent(parent, false);
            go.transform.localPosition = Vector3.zero;
            go.transform.localRotation = Quaternion.identity;
            go.transform.localScale = Vector3.one;

            if (parent != null)
                go.layer = parent.gameObject.layer;
        }
        else
        {
            // Without a prefab the object has only a Transform and starts on layer 0 unless a
            // parent supplies one.
            go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = Vector3.zero;
            go.transform.localRotation = Quaternion.identity;
            go.transform.localScale = Vector3.one;
            if (parent != null)
                go.layer = parent.gameObject.layer;
        }

        return go;
    }

    /// <summary>
    /// With a prefab, T is only looked up on the clone's root, never added. If it is missing, the
    /// clone is destroyed and null is returned. Without a prefab, a fresh object gets T added.
    /// </summary>
    public static T CreateGameObject<T>(GameObject res, string name, Transform parent) where T : Component
    {
        GameObject go;

        if (null != res)
        {
            go = GameObject.Instantiate(res) as GameObject;
            go.name = name;
            go.transform.SetParent(parent, false);
            go.transform.localPosition = Vector3.zero;
            go.transform.localRotation = Quaternion.identity;
            go.transform.localScale = Vector3.one;

            if (parent != null)
                go.layer = parent.gameObject.layer;
            T u = go.GetComponent<T>();
            if (u == null)
            {
                GameObject.Destroy(go);
            }
            return u;
        }
        else
        {
            go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = Vector3.zero;
            go.transform.localRotation = Quaternion.identity;
            go.transform.localScale = Vector3.one;
            if (parent != null)
                go.layer = parent.gameObject.layer;
        }
        return go.AddComponent<T>();
    }
    /// <summary>
    /// 根据PrimitiveType类型创建一个基本游戏类型对象(Sphere、Cube等)
    /// </summary>
    public static GameObject CreateGameObject(PrimitiveType primitive, string name, Transform parent)
    {
        GameObject go = GameObject.CreatePrimitive(primitive);
        go.name = name;
        go.transform.SetParent(parent, false);
        go.transform.localPosition = Vector3.zero;
        go.transform.localRotation = Quaternion.identity;
        go.transform.localScale = Vector3.one;


        if (parent != null)
            go.layer = parent.gameObject.layer;

        // CreatePrimitive adds a default collider, which is removed here so the primitive is
        // visual only. Destroy is deferred, so the collider stays until the end of the current
        // frame.
        if (null != go.GetComponent<Collider>())
        {
            GameObject.Destroy(go.GetComponent<Collider>());
        }

        return go;
    }
    /// <summary>
    /// 递归查找子节点
    /// </summary>
    public static Transform FindChildRecur(this Transform parent, string childName)
    {
        // Find covers only direct children, so that level is checked first. Then each child's
        // subtree is searched depth first in index order, so with A/X/Target and B/Target the
        // deeper match under A wins. parent itself is never compared.
        Transform child = parent.Find(childName);
        if (child == null)
        {
            int childcnt = parent.childCount;
            for (int i = 0; i < childcnt; i++)
            {
                Transform grandchild = FindChildRecur(parent.GetChild(i), childName);
                if (grandchild != null)
                    return grandchild;
            }
            return null;
        }
        else
            return child;
    }

    public static void SetIdentity(this Transform trans)
    {
        trans.localPosition = Vector3.zero;
        trans.localRotation = Quaternion.identity;
        trans.localScale = Vector3.one;
    }
    /// <summary>
    /// The first T on go or one of its parents; null for no object.
    /// </summary>
    public static T FindInParents<T>(this GameObject go) where T : Component
    {
        return go == null ? null : go.GetComponentInParent<T>();
    }

    public static void SetTransformIdentity(this GameObject go)
    {
        Transform trans = go.transform;
        trans.localPosition = Vector3.zero;
        trans.localRotation = Quaternion.identity;
        trans.localScale = Vector3.one;
    }

    public static void SetTransformIdentity(this Component com)
    {
        Transform trans = com.transform;
        // A RectTransform is placed by anchoredPosition, which zeroes only x and y relative to its
        // anchors and keeps localPosition.z. The overloads that take a parent zero localPosition
        // for every transform.
        if (trans is RectTransform)
        {
            (trans as RectTransform).anchoredPosition = Vector2.zero;
            trans.localRotation = Quaternion.identity;
            trans.localScale = Vector3.one;
            return;
        }
        trans.localPosition = Vector3.zero;
        trans.localRotation = Quaternion.identity;
        trans.localScale = Vector3.one;
    }


    public static void SetIdentity(this Transform trans, Transform parent)
    {
        trans.SetParent(parent, false);
        trans.localPosition = Vector3.zero;
        trans.localRotation = Quaternion.identity;
        trans.localScale = Vector3.one;
    }

    public static void SetTransformIdentity(this GameObject go, Transform parent)
    {
        Transform trans = go.transform;
        trans.SetParent(parent, false);
        trans.localPosition = Vector3.zero;
        trans.localRotation = Quaternion.identity;
        trans.localScale = Vector3.one;
    }

    public static void SetTransformIdentity(this Component com, Transform parent)
    {
        Transform trans = com.transform;
        trans.SetParent(parent, false);
        trans.localPosition = Vector3.zero;
        trans.localRotation = Quaternion.identity;
        trans.localScale = Vector3.one;
    }

    // 得到某个索引（index）项的对象，
    // 如果该对象没有创建，那么根据prefab的父节点创建这个对象，
    // 并把这个对象放在对象池(pool)的第index位置。
    public static T GetOrCreateUI<T>(T prefab, int index, T[] pool) where T : Component
    {
        // index must be in range. An empty slot gets a clone created beside prefab under the
        // prefab's parent, reset so a RectTransform sits at its anchors. Later calls with the same
        // index return that clone, and the prefab itself never enters the pool.
        T result = pool[index];
        if (pool[index] == null)
        {
            result = UnityEngine.Object.Instantiate<T>(prefab, prefab.transform.parent);
            result.SetTransformIdentity();
            pool[index] = result;
        }
        return result;
    }

    // 隐藏UI对象池数组(pool)中的对象，用于Reload时
    public static void DisableTailUIs<T>(int startIndex, T[] pool) where T : Component
    {
        // Stops at the first null or already inactive entry. With [a, b, c inactive, d active] and
        // startIndex 1, only b is hidden and d stays active.
        for (int i = startIndex; i < pool.Length; i++)
        {
            if (pool[i] != null && pool[i].gameObject.activeSelf)
                pool[i].gameObject.SetActive(false);
            else
                break;
        }
    }

    public static T[] ResourcesLoadArray<T>(string path, string format, bool emptyNull) where T : UnityEngine.Object
    {
        List<T> list = new List<T>();
        // When the bare path loads, it becomes element 0 and numbering starts at 1; otherwise
        // numbering starts at 0.
        T t = UnityEngine.Resources.Load<T>(path);
        int i = 0;

        if (t != null)
        {
            list.Add(t);
            i = 1;
        }

        T fab;
        do
        {
            // format gets path as {0} and the counter as {1}. With "Fx" and "{0}_{1}", the loads
            // are Fx, then Fx_1, Fx_2 and so on.
            fab = UnityEngine.Resources.Load<T>(string.Format(format, path, i));
            // && binds tighter than ||, so the loop stops at the first missing index, or at index
            // 1 or 2 when the load repeats an asset already listed. That is the case for a format
            // without {1}, such as "{0}_x".
            if (fab == null || (i == 1 || i == 2) && list.Contains(fab)) break;
            list.Add(fab);
            i++;
        }
        while (i < 1024);

        if (emptyNull && list.Count == 0)
        {
            return null;
        }
        else
        {
            return list.ToArray();
        }
    }

    public static void DestroyChild(GameObject gameObject)
    {
        // Destroy is deferred to the end of the frame, so childCount and the indices stay fixed
        // during the loop and each child is reached once.
        for (int i = 0; i < gameObject.transform.childCount; i++)
        {
            UnityEngine.Object.Destroy(gameObject.transform.GetChild(i).gameObject);
        }
    }

    public static bool IsValidFileName(this string name, bool allowSlash)
    {
        // The 50-character limit and the character scan below use the untrimmed name, while the
        // pattern checks use the trimmed copy.
        if (name.Length > 50) return false;

        string name2 = name.Trim();
        if (string.IsNullOrEmpty(name2)) return false;
        if (name2 == ".") return false;
        if (name2 == "..") return false;
        if (name2 == "...") return false;

        // These reject parent references, dots or spaces next to a separator, and doubled
        // separators, for both slash kinds. With allowSlash, "maps/a.txt" passes, but "maps
        // /a.txt", "maps//a.txt" and "maps/.a" fail.
        if (name2.IndexOf("..") >= 0) return false;
        if (name2.IndexOf("./") >= 0) return false;
        if (name2.IndexOf(".\\") >= 0) return false;
        if (name2.IndexOf("/.") >= 0) return false;
        if (name2.IndexOf("\\.") >= 0) return false;
        if (name2.IndexOf(" /") >= 0) return false;
        if (name2.IndexOf(" \\") >= 0) return false;
        if (name2.IndexOf("/ ") >= 0) return false;
        if (name2.IndexOf("\\ ") >= 0) return false;
        if (name2.IndexOf("//") >= 0) return false;
        if (name2.IndexOf("\\\\") >= 0) return false;

        if (name2[0] == '.') return false;
        if (name2[name2.Length - 1] == '.') return false;

        if ((name2[0] == '/') || (name2[0] == '\\')) return false;
        if ((name2[name2.Length - 1] == '/') || (name2[name2.Length - 1] == '\\')) return false;

        // With allowSlash false any separator fails, so only a single name can pass.
        for (int i = 0; i < name.Length; i++)
        {
            if (name[i] == ':' || name[i] == '*' || name[i] == '?' || name[i] == '"' || name[i] == '<' || name[i] == '>' || name[i] == '|' || name[i] == '\r' || name[i] == '\n' || name[i] == '\t')
                return false;
            if (!allowSlash)
            {
                if (name[i] == '\\' || name[i] == '/') return false;
            }
        }
        return true;
    }

    public static string ValidFileName(this string name)
    {
        // Each forbidden character, separators included, becomes one space, so the length is kept
        // and "a:b/c" gives "a b c". Dots are left alone, so "..x" still fails IsValidFileName.
        System.Text.StringBuilder sb = new System.Text.StringBuilder(name.Length + 5);

        for (int i = 0; i < name.Length; i++)
        {
            if (name[i] == ':' || name[i] == '*' || name[i] == '?' || name[i] == '"' || name[i] == '<' || name[i] == '>' || name[i] == '|' || name[i] == '\\' || name[i] == '/' || name[i] == '\r' || name[i] == '\n' || name[i] == '\t')
            {
                sb.Append(" ");
            }
            else
            {
                sb.Append(name[i]);
            }
        }
        return sb.ToString();
    }

    /// <summary>
    /// Any character below space or in the forbidden set fails, as do "..", a leading dot and a
    /// trailing dot. An empty string fails too, since LastIndexOf returns -1, which equals Length -
    /// 1.
    /// </summary>
    public static bool IsValidDirectoryName(this string name)
    {
        for (int i = 0; i != name.Length; ++i)
        {
            char c = name[i];
            if (c == ':' || c == '*' || c == '?' || c == '"' || c == '<' || c == '>' || c == '|' || c == '\\' || c == '/' || c == '\r' || c == '\n' || c == '\t' || c < ' ')
                return false;
        }
        if (name.IndexOf("..") >= 0) return false;
        if (name.IndexOf(".") == 0) return false;
        if (name.LastIndexOf(".") == name.Length - 1) return false;
        return true;
    }

    /// <summary>
    /// Same checks as IsValidDirectoryName.
    /// </summary>
    public static bool IsValidFileName(this string name)
    {
        for (int i = 0; i != name.Length; ++i)
        {
            char c = name[i];
            if (c == ':' || c == '*' || c == '?' || c == '"' || c == '<' || c == '>' || c == '|' || c == '\\' || c == '/' || c == '\r' || c == '\n' || c == '\t' || c < ' ')
                return false;
        }
        if (name.IndexOf("..") >= 0) return false;
        if (name.IndexOf(".") == 0) return false;
        if (name.LastIndexOf(".") == name.Length - 1) return false;
        return true;
    }

    public static string SingleLine(this string s)
    {
        // CRLF is replaced before LF so each Windows line break becomes one space, not two. A lone
        // CR is kept.
        return s.Replace("\r\n", " ").Replace("\n", " ");
    }

    public static string AntiCode(this string s)
    {

        // One character in, one out: a double quote becomes a backtick, angle brackets become
        // their fullwidth forms and a tab becomes a space.
        System.Text.StringBuilder sb = new System.Text.StringBuilder(s.Length + 10);

        for (int i = 0; i < s.Length; i++)
        {
            if (s[i] == '"')
            {
                sb.Append("`");
            }
            else if (s[i] == '<')
            {
                sb.Append("＜");
            }
            else if (s[i] == '>')
            {
                sb.Append("＞");
            }
            else if (s[i] == '\t')
            {
                sb.Append(" ");
            }
            else
            {
                sb.Append(s[i]);
            }
        }

        return sb.ToString();
    }

    public static string ChatFilter(this string s)
    {

        System.Text.StringBuilder sb = new System.Text.StringBuilder(90);

        // Same mapping as AntiCode, but only the first 80 characters are read, so a 100-character
        // input comes back as 80.
        for (int i = 0; i < s.Length && i < 80; i++)
        {
            if (s[i] == '"')
            {
                sb.Append("`");
            }
            else if (s[i] == '<')
            {
                sb.Append("＜");
            }
            else if (s[i] == '>')
            {
                sb.Append("＞");
            }
            else if (s[i] == '\t')
            {
                sb.Append(" ");
            }
            else
            {
                sb.Append(s[i]);
            }
        }

        return sb.ToString();
    }

    public static string SlashDirectory(this string dir)
    {
        // Null and empty both give "" with no trailing slash.
        if (dir == null) return "";

        if (dir == "") return "";

        // Backslashes become slashes, then two passes halve doubled slashes, so "a////b" becomes
        // "a//b" and then "a/b". A run of up to four slashes ends as one.
        dir = dir.Replace("\\", "/").Replace("//", "/").Replace("//", "/");
        if (dir[dir.Length - 1] != '/') dir += "/";
        return dir;
    }

    public static string SlashFilename(this string dir)
    {
        if (dir == null) return "";

        if (dir == "") return "";

        dir = dir.Replace("\\", "/").Replace("//", "/").Replace("//", "/");
        return dir;
    }

    public static bool CheckPathForNewProject(string try_path)
    {
        string path = SlashDirectory(try_path);
        // A missing folder counts as usable, as does one with no files and no subfolders.
        if (!System.IO.Directory.Exists(path)) return true;

        string[] files = System.IO.Directory.GetFiles(path);
        string[] dirs = System.IO.Directory.GetDirectories(path);
        if (files.Length == 0 && dirs.Length == 0) return true;
        return false;
    }

    public static string ClampByDot(this string s, int maxlength)
    {
        // The limit is raised to 3, and a longer string is cut to maxlength - 2 characters plus
        // "..". "abcdefgh" with 5 gives "abc..", and "abcd" with 1 gives "a..".
        if (maxlength < 3) maxlength = 3;

        if (s.Length > maxlength)
            return s.Substring(0, maxlength - 2) + "..";

        return s;
    }

    public static string NewFileName(string path, string filename, string ext)
    {
        // A blank name becomes "Untitled" before sanitising. ext is appended as given, so it
        // carries its own dot.
        if (filename.Trim().Length < 1) filename = "Untitled";

        filename = ValidFileName(filename);

        path = SlashDirectory(path);
        string filenamefull = path + filename + ext;
        // When the plain name is taken, numbering starts at 2: with dir/Map.txt present, dir/Map
        // (2).txt is tried next. Only the disk is checked; no file is created.
        if (System.IO.File.Exists(filenamefull))
        {
            int num = 2;
            do
            {
                filenamefull = path + filename + " (" + num + ")" + ext;
                num++;
            } while (System.IO.File.Exists(filenamefull));
        }
        return filenamefull;
    }

    public static string NewFilePath(string path)
    {
        // The blank check runs first, so SlashDirectory always returns a trailing slash for
        // Substring to drop.
        if (path.Trim().Length < 1) path = "New Folder";

        path = SlashDirectory(path);
        path = path.Substring(0, path.Length - 1); //remove '/'

        string filenamefull = path;
        // Probing uses the name without the slash, so a taken "saves/New Folder" gives "saves/New
        // Folder (2)/".
        if (System.IO.Directory.Exists(filenamefull))
        {
            int num = 2;
            do
            {
                filenamefull = path + " (" + num + ")";
                num++;
            } while (System.IO.Directory.Exists(filenamefull));
        }

        return filenamefull + "/";
    }

    public static string NewFileName01(string path, string filename, string ext)
    {
        if (filename.Trim().Length < 1) filename = "Untitled";

        filename = ValidFileName(filename);

        path = SlashDirectory(path);
        string filenamefull = "";

        int num = 0;
        // The number is always added, starting at 001 and padded to three digits, as in "Shot
        // 001.png". Past 999 it grows to four digits.
        do
        {
            num++;
            filenamefull = path + filename + " " + num.ToString("000") + ext;
        } while (System.IO.File.Exists(filenamefull));

        return filenamefull;
    }

}
