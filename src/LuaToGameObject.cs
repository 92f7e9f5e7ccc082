/*
 * Exposes GameObject, Transform and Animator operations to Lua by registering static callbacks
 * under GO_ and Animator_ names on the UnityEngine.GameObject Lua class. Each callback reads the
 * target object from stack slot 1, reads its other arguments from later slots, acts on Unity
 * objects and returns how many values it pushed back to Lua. Property setters take the new value
 * from slot 3, while functions read their arguments from slot 2 onward. The helpers GetComponent
 * and GetSelfComponent resolve an optional child path, so the Animator_Play and Animator_Stop
 * callbacks can act on a descendant instead of the object itself.
 */
using FW;
using DG.Tweening;
using GameMod;
using LuaInterface;
using System;
using UnityEngine;

public class LuaToGameObject
{
    #region public

    /// <summary>
    /// Registers UnityEngine.Object with object as its base, then GameObject with
    /// UnityEngine.Object as its base, so the base class exists before the derived one names it.
    /// The functions and properties are bound inside the GameObject using block, while that
    /// registration object is still alive. It is disposed at the end of that block.
    /// </summary>
    public static void Register(IntPtr L)
    {
        using (var objectClass = LuaRgsHelper.RgsClass<UnityEngine.Object, object>("UnityEngine.Object"))
        {

        }

        using (var gameObjectClass = LuaRgsHelper.RgsClass<GameObject, UnityEngine.Object>("UnityEngine.GameObject"))          //注册父类
        {
            // Lua-visible names map onto the callbacks below. GO_GetNGUILazyTexture, GO_index and
            // the two script entries use C# names that differ from the Lua names.
            LuaRgsHelper.FunctionX("GO_GetComponent", GO_GetComponent);
            LuaRgsHelper.FunctionX("GO_EnableComponent", GO_EnableComponent);
            LuaRgsHelper.FunctionX("GO_DeleteComponent", GO_DeleteComponent);
            LuaRgsHelper.FunctionX("GO_Find", GO_Find);
            LuaRgsHelper.FunctionX("GO_DestroySelf", GO_DestroySelf);
            LuaRgsHelper.FunctionX("GO_GetChild", GO_GetChild);

            LuaRgsHelper.FunctionX("GO_AddChild", GO_AddChild);
            LuaRgsHelper.FunctionX("GO_DestroyChild", GO_DestroyChild);
            LuaRgsHelper.FunctionX("GO_GetNGUILazyTexture", GetNGUILazyTexture);

            LuaRgsHelper.FunctionX("GO_SetPosition", GO_SetPosition);
            LuaRgsHelper.FunctionX("GO_GetPosition", GO_GetPosition);

            LuaRgsHelper.FunctionX("GO_RotationZ", GO_RotationZ);                //这里只允许绕本身局部坐标系
            LuaRgsHelper.FunctionX("GO_TweenRotate2D", GO_TweenRotate2D);

            LuaRgsHelper.FunctionX("GO_SetScript", LuaToScriptObject.SetScript);
            LuaRgsHelper.FunctionX("GO_RemoveScript", LuaToScriptObject.RemoveScript);
            LuaRgsHelper.FunctionX("GO_SetSortedBehavior", GO_SetSortedBehavior);

            LuaRgsHelper.FunctionX("GO_ShakePosition", GO_ShakePosition);
            LuaRgsHelper.FunctionX("GO_WorldPointToLocal", GO_WorldPointToLocal);

            LuaRgsHelper.FunctionX("GO_PlayAnimation", GO_PlayAnimation);
            LuaRgsHelper.FunctionX("Animator_Play", Animator_Play);
            LuaRgsHelper.FunctionX("Animator_Stop", Animator_Stop);
            LuaRgsHelper.FunctionX("Animator_PlayByParam", Animator_PlayByParam);
            LuaRgsHelper.FunctionX("Animator_GetCurrentStateLength", Animator_GetCurrentStateLength);

            // A null setter makes GO_self and GO_childCount read-only from Lua.
            LuaRgsHelper.PropertyX("GO_self", get_GO_self, null);

            LuaRgsHelper.PropertyX("GO_active", get_GO_active, set_GO_active);
            LuaRgsHelper.PropertyX("GO_depth", get_GO_depth, set_GO_depth);
            LuaRgsHelper.PropertyX("GO_parent", get_GO_parent, set_GO_parent);
            LuaRgsHelper.PropertyX("GO_childCount", get_GO_childCount, null);
            LuaRgsHelper.PropertyX("GO_index", get_GO_gameId, set_GO_gameId);
            LuaRgsHelper.PropertyX("GO_worldPoint", get_GO_worldPoint, set_GO_worldPoint);
        }

        // The weak type info is added for UnityEngine.Object after both class registrations have
        // been closed.
        LuaToAddonMgr.Weak.AddTypeInfo<LuaToAddonMgr.Weak.TypeInfo_Weak>(typeof(UnityEngine.Object));
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int get_GO_worldPoint(IntPtr L)
    {
        Transform GO_self = LuaRgsHelper.GetTransform(1);

        LuaScriptMgr.Push(L, GO_self.position);
        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int set_GO_worldPoint(IntPtr L)
    {
        Transform GO_self = LuaRgsHelper.GetTransform(1);
        Vector3 value = LuaScriptMgr.GetVector3(L, 3);
        GO_self.position = value;
        return 0;
    }

    //获取组件
    static T GetComponent<T>(GameObject GO_self, int topstack)
    {
        GameObject targetGO = GO_self;
        if (LuaRgsHelper.IsArg(topstack))                               //参数1
        {
            string path = LuaRgsHelper.Get<string>(topstack);
            if (path != null && path.Length > 0)
            {
                // A missing path gives no component; an empty or null path only logs and falls
                // back to this object.
                Transform child = targetGO.transform.Find(path);    //获取组件相对于本身的路径(比如n层子物体)
                if (child == null)
                    return default(T);
                targetGO = child.gameObject;
            }
            else
            {
                FW.FWDebugUtil.LogError("bad arg {0}, need child name.", topstack);
            }
        }

        // Searches only the resolved object, not its children.
        return targetGO.GetComponent<T>();
    }


    //只能向角色的正前方进行绕z轴的旋转
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int GO_RotationZ(IntPtr L)
    {
        GameObject GO_self = LuaRgsHelper.GetGameObject(1);
        float angle = LuaRgsHelper.Get<float>(2);

        Transform tf = GO_self.transform;
        Quaternion cur_qr = tf.localRotation;
        Quaternion qr = Quaternion.Euler(0, 0, angle);
        tf.localRotation = cur_qr * qr;
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int GO_WorldPointToLocal(IntPtr L)
    {
        GameObject GO_self = LuaRgsHelper.GetGameObject(1);
        Transform tf = GO_self.transform;

        Vector3 nwp = LuaScriptMgr.GetVector3(L, 2);
        int mode = 0;
        if (LuaRgsHelper.IsType<int>(3))                        //模式:1,只按本身的世界位置做坐标偏移(不考虑旋转和缩放).否则直接转局部坐标(默认)
        {
            mode = LuaRgsHelper.Get<int>(3);
        }

        // The starting value is always overwritten by one of the two branches.
        Vector3 newLp = tf.localPosition;
        if (mode == 1)
        {
            // Builds a translation-only matrix, so inverting it just subtracts the world position.
            // With the object at (10,5,0) and the point at (12,8,0), the result is (2,3,0),
            // whatever the rotation or scale.
            Matrix4x4 matrix = new Matrix4x4();
            matrix.SetTRS(tf.position, Quaternion.identity, Vector3.one);                       //使用转换矩阵
            newLp = matrix.inverse.MultiplyPoint(nwp);
        }
        else
        {
            // Uses the rotation and scale of the whole parent chain, so a parent scaled by 2
            // halves the result.
            newLp = tf.InverseTransformPoint(nwp);              //直接转局部坐标
        }
        // CeilToInt rounds toward positive infinity, so 2.1 becomes 3 and -2.7 becomes -2.
        newLp.x = Mathf.CeilToInt(newLp.x);
        newLp.y = Mathf.CeilToInt(newLp.y);
        newLp.z = Mathf.CeilToInt(newLp.z);
        LuaScriptMgr.Push(L, newLp);
        return 1;
    }

    //销毁子物体
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int GO_DestroyChild(IntPtr L)
    {
        GameObject GO_self = LuaRgsHelper.GetGameObject(1);
        int index = LuaRgsHelper.Get<int>(2);

        Transform tf = GO_self.transform;
        if (index >= 0 && index < tf.childCount)
        {
            GameObject child = tf.GetChild(index).gameObject;
            child.GreenRecycle();
        }
        return 0;
    }

    //添加子物体
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int GO_AddChild(IntPtr L)
    {
        GameObject GO_self = LuaRgsHelper.GetGameObject(1);
        string path = LuaRgsHelper.Get<string>(2);

        GameObject child = GO_self.SpawnGameObject(path);

        // A null spawn raises a Lua error with this message.
        if (child == null)
        {
            LuaDLL.luaL_error(L, "invalid arguments to method: GO_AddChild");
            LuaRgsHelper.PutNil();
            return 1;
        }
        LuaRgsHelper.Put<GameObject>(child);
        return 1;
    }

    //获取父对象
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int get_GO_parent(IntPtr L)
    {
        GameObject GO_self = LuaRgsHelper.GetGameObject(1);
        Transform tf = GO_self.transform.parent;
        if (tf == null)
        {
            LuaRgsHelper.PutNil();
        }
        else
        {
            LuaRgsHelper.Put<GameObject>(tf.gameObject);
        }
        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int set_GO_parent(IntPtr L)
    {
        // Slot 3 holds the new parent. Unity's bool conversion is false for null or destroyed
        // objects, so passing nil detaches the object to the scene root. Assigning
        // Transform.parent keeps the world position.
        GameObject GO_self = LuaRgsHelper.GetGameObject(1);
        GameObject parent = LuaRgsHelper.Get<GameObject>(3);

        GO_self.transform.parent = parent ? parent.transform : null;
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int get_GO_childCount(IntPtr L)
    {
        // Counts only direct children.
        Transform GO_self = LuaRgsHelper.GetTransform(1);
        LuaRgsHelper.Put<int>(GO_self.childCount);
        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int set_GO_depth(IntPtr L)
    {
        GameObject GO_self = LuaRgsHelper.GetGameObject(1);

        BoxCollider collider = GCOptimize.X_GetComponent<BoxCollider>(GO_self);
        if (collider != null)
        {
            float value = LuaRgsHelper.Get<float>(3);
            collider.center = new Vector3(collider.center.x, collider.center.y, value);
        }
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int get_GO_depth(IntPtr L)
    {
        GameObject GO_self = LuaRgsHelper.GetGameObject(1);
        BoxCollider collider = GCOptimize.X_GetComponent<BoxCollider>(GO_self);
        if (collider != null)
        {
            float value = collider.center.z;
            LuaRgsHelper.Put<float>(value);
            return 1;
        }
        return 0;
    }

    //特效类专用
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int set_GO_gameId(IntPtr L)
    {
        GameObject GO_self = LuaRgsHelper.GetGameObject(1);
        var comp = GameIndexComponent.CheckArg(GO_self);
        comp.gameId = LuaRgsHelper.Get<int>(3);
        return 0;
    }

    //特效类专用
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int get_GO_gameId(IntPtr L)
    {
        GameObject GO_self = LuaRgsHelper.GetGameObject(1);
        var comp = GameIndexComponent.CheckArg(GO_self);
        LuaRgsHelper.Put<int>(comp.gameId);
        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int GetNGUILazyTexture(IntPtr L)
    {
        GameObject go = LuaRgsHelper.GetGameObject(1);
        GameObject subgo = go;

        switch (LuaDLL.lua_type(L, 2))
        {
            case LuaTypes.LUA_TSTRING:
                {
                    string path = LuaDLL.lua_tostring(L, 2);
                    Transform sub = go.transform.Find(path);
                    if (sub == null)
                    {
                        LuaRgsHelper.PutNil();
                        return 1;
                    }
                    subgo = sub.gameObject;
                }
                break;
            case LuaTypes.LUA_TNUMBER:
                {
                    // The Lua number is truncated, so 1.9 selects child 1.
                    int index = (int)LuaDLL.lua_tonumber(L, 2);
                    Transform trans = go.transform;
                    if (index >= trans.childCount)
                    {
                        LuaRgsHelper.PutNil();
                        return 1;
                    }
                    trans = trans.GetChild(index);
                    subgo = trans.gameObject;
                }
                break;
        }
        // Pushes whatever X_GetComponent returns, which may be a null component when the object
        // has none.
        NGUILazyTexture comp = GCOptimize.X_GetComponent<NGUILazyTexture>(subgo);
        LuaRgsHelper.Put<NGUILazyTexture>(comp);
        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int GO_GetComponent(IntPtr L)
    {
        GameObject GO_self = LuaRgsHelper.GetGameObject(1);
        Type t = LuaRgsHelper.Get<Type>(2);
        GameObject targetGO = GO_self;
        switch (LuaDLL.lua_type(L, 3))
        {
            case LuaTypes.LUA_TSTRING:
                {
                    string path = LuaDLL.lua_tostring(L, 3);
                    Transform sub = GO_self.transform.Find(path);
                    if (sub == null)
                    {
                        LuaRgsHelper.PutNil();
                        return 1;
                    }
                    targetGO = sub.gameObject;
                }
                break;
            case LuaTypes.LUA_TNUMBER:
                {
                    int index = (int)LuaDLL.lua_tonumber(L, 3);
                    Transform trans = GO_self.transform;
                    if (index >= trans.childCount)
                    {
                        LuaRgsHelper.PutNil();
                        return 1;
                    }
                    trans = trans.GetChild(index);
                    targetGO = trans.gameObject;
                }
                break;
        }

        var com = GCOptimize.X_GetComponent(targetGO, t);
        LuaRgsHelper.Put<Component>(com);
        return 1;
    }

    //使能或禁用组件(前置条件:组件需要继承Behaviour)扩展
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int GO_EnableComponent(IntPtr L)
    {
        GameObject GO_self = LuaRgsHelper.GetGameObject(1);
        Type t = LuaRgsHelper.Get<Type>(2);

        // Unlike the other lookups, this calls GameObject.GetComponent directly and does not go
        // through GCOptimize.
        Component com = GO_self.GetComponent(t);
        if (com == null)
        {
            return 0;
        }

        Behaviour behaviour = com as Behaviour;
        if (behaviour == null)
        {
            return 0;
        }

        bool value = LuaRgsHelper.Get<bool>(3);
        behaviour.enabled = value;
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int GO_DeleteComponent(IntPtr L)
    {
        GameObject GO_self = LuaRgsHelper.GetGameObject(1);
        Type t = LuaRgsHelper.Get<Type>(2);
        // Destroy removes the component at the end of the frame, so it is still found during the
        // current frame. DestroyImmediate removes it at once.
        bool immediate = LuaRgsHelper.Get<bool>(3);

        var com = GCOptimize.X_GetComponent(GO_self, t);
        if (com == null)
        {
            return 0;
        }

        if (!immediate)
        {
            UnityEngine.Object.Destroy(com);
        }
        else
        {
            UnityEngine.Object.DestroyImmediate(com);
        }
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int GO_Find(IntPtr L)
    {
        GameObject GO_self = LuaRgsHelper.GetGameObject(1);
        string path = LuaRgsHelper.Get<string>(2);
        var tf = GO_self.transform.Find(path);
        if (tf == null)
        {
            LuaRgsHelper.PutNil();
            return 1;
        }
        LuaRgsHelper.Put<GameObject>(tf.gameObject);
        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int GO_GetChild(IntPtr L)
    {
        GameObject GO_self = LuaRgsHelper.GetGameObject(1);
        int index = LuaRgsHelper.Get<int>(2);

        Transform tf = GO_self.transform;
        // Only the upper bound is checked. An index at or past childCount returns nil.
        if (index >= tf.childCount)
        {
            LuaRgsHelper.PutNil();
            return 1;
        }
        GameObject child = tf.GetChild(index).gameObject;
        LuaRgsHelper.Put<GameObject>(child);
        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int GO_DestroySelf(IntPtr L)
    {
        GameObject GO_self = LuaRgsHelper.GetGameObject(1);
        if (GO_self != null)
        {
            UnityEngine.Object.Destroy(GO_self);
        }
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int get_GO_self(IntPtr L)
    {
        GameObject GO_self = LuaRgsHelper.GetGameObject(1);

        LuaToVariables gotovariables = GCOptimize.X_GetComponent<LuaToVariables>(GO_self);
        if (gotovariables == null || gotovariables.m_ref_self < 0)              //如果为null(代表源生物体)，或是未被赋值状态
        {
            LuaDLL.lua_pushnil(L);
            return 1;
        }

        gotovariables.Init();

        LuaDLL.lua_rawgeti(L, LuaIndexes.LUA_REGISTRYINDEX, gotovariables.m_ref_self);
        return 1;
    }

    //读取激活状态
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int get_GO_active(IntPtr L)
    {
        GameObject GO_self = LuaRgsHelper.GetGameObject(1);
        LuaRgsHelper.Put<bool>(GO_self.activeSelf);
        return 1;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int set_GO_active(IntPtr L)
    {
        GameObject GO_self = LuaRgsHelper.GetGameObject(1);
        bool active = LuaRgsHelper.Get<bool>(3);
        GO_self.SetActive(active);
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int GO_SetPosition(IntPtr L)
    {
        Transform tf = LuaRgsHelper.GetTransform(1);
        float x = LuaRgsHelper.Get<float>(2);
        float y = LuaRgsHelper.Get<float>(3);
        float z = tf.localPosition.z;

        if (LuaRgsHelper.IsType<float>(4))                              //可选参数(设置z)
        {
            z = LuaRgsHelper.Get<float>(4);
        }

        tf.localPosition = new Vector3(x, y, z);
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int GO_GetPosition(IntPtr L)
    {
        Transform tf = LuaRgsHelper.GetTransform(1);
        Vector3 pos = tf.localPosition;
        LuaRgsHelper.Put<float>(pos.x);
        LuaRgsHelper.Put<float>(pos.y);
        LuaRgsHelper.Put<float>(pos.z);
        return 3;
    }

    /// <summary>
    /// Always uses the object in slot 1, with the optional child path read from topstack.
    /// </summary>
    static T GetSelfComponent<T>(int topstack)
    {
        GameObject GO_self = LuaRgsHelper.GetGameObject(1);
        return GetComponent<T>(GO_self, topstack);
    }

    #region 动画
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int GO_PlayAnimation(IntPtr L)
    {
        GameObject go = LuaRgsHelper.GetGameObject(1);
        string aniName = LuaRgsHelper.Get<string>(2);

        Animator animator = GCOptimize.X_GetComponent<Animator>(go);
        if (animator != null)
        {
            animator.Rebind();                      //对unity prefab复制的源预置对象的动画状态进行同步强制刷新
            float playSpeed = 1;
            if (LuaRgsHelper.IsType<float>(3))     //可选参数
            {
                playSpeed = LuaRgsHelper.Get<float>(3);
            }

            animator.speed = playSpeed;
            // Plays the named state on the default layer but does not enable a disabled Animator,
            // unlike Animator_Play.
            animator.Play(aniName);
        }
        else
        {
            FWDebugUtil.LogError("GO_PlayAnimation err.not find Animator");
        }
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int Animator_Play(IntPtr L)
    {
        // The state name is in slot 2 and the optional child path is in slot 3. The Animator is
        // enabled first so the state can run after Animator_Stop.
        Animator animator = GetSelfComponent<Animator>(3);
        string aniName = LuaRgsHelper.Get<string>(2);
        if (animator == null)
        {
            FWDebugUtil.LogError("Animator_Play err.not find Animator");
            return 0;
        }

        animator.enabled = true;

        animator.Play(aniName);
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int Animator_Stop(IntPtr L)
    {
        // The optional child path is in slot 2. Disabling the Animator freezes it without
        // resetting its state.
        Animator animator = GetSelfComponent<Animator>(2);
        if (animator == null)
        {
            FWDebugUtil.LogError("Animator_Stop err.not find Animator");
            return 0;
        }
        animator.enabled = false;
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int Animator_PlayByParam(IntPtr L)
    {
        // Slot 1 must hold an Animator rather than a GameObject. The float parameter is set before
        // the state starts on layer 0 at normalizedTime, where 0 is the start and 1 is the end.
        Animator animator = LuaRgsHelper.Get<Animator>(1);
        string pname = LuaRgsHelper.Get<string>(2);
        float pvalue = LuaRgsHelper.Get<float>(3);
        string stateName = LuaRgsHelper.Get<string>(4);
        float normalizedTime = LuaRgsHelper.Get<float>(5);

        animator.SetFloat(pname, pvalue);
        animator.Play(stateName, 0, normalizedTime);
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int Animator_GetCurrentStateLength(IntPtr L)
    {
        // Reads layer 0 only. If a transition has just been requested, this may still report the
        // previous state's length.
        Animator animator = LuaRgsHelper.Get<Animator>(1);
        float value = animator.GetCurrentAnimatorStateInfo(0).length;
        LuaRgsHelper.Put<float>(value);
        return 1;
    }
    #endregion


    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int GO_ShakePosition(IntPtr L)          //shake振动
    {
        // Shakes the object using a DOTween tween with duration from slot 2, and with x and y
        // strengths from slots 3 and 4. The Z strength is 0, so the object only moves in the
        // plane. The fixed arguments give 10 vibrations and 90 randomness, snap to whole units and
        // do not fade out.
        GameObject go = LuaRgsHelper.GetGameObject(1);
        Transform tf = go.transform;
        float fduration = LuaRgsHelper.Get<float>(2);
        float x = LuaRgsHelper.Get<float>(3);
        float y = LuaRgsHelper.Get<float>(4);
        Vector3 strength = new Vector3(x, y, 0);
        tf.DOShakePosition(fduration, strength, 10, 90, true, false);
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    static int GO_TweenRotate2D(IntPtr L)           //2D旋转:1播放,2等待,3停止
    {
        // Slot 2 selects the action: 1 plays, 2 waits for the duration in slot 3, and 3 stops. Any
        // other value does nothing.
        GameObject go = LuaRgsHelper.GetGameObject(1);
        Rotate2DComponent com = Rotate2DComponent.CheckArg(go);

        int state = LuaRgsHelper.Get<int>(2);

        if (state == 1)
        {
            // A speed given in slot 3 is stored on the component, so later plays without one reuse
            // it.
            float angleSpeed = com.YO_angleSpeed;
            if (LuaRgsHelper.IsType(3, typeof(float)))      //满足可选参数就替换
            {
                angleSpeed = LuaRgsHelper.Get<float>(3);
            }
            com.YO_angleSpeed = angleSpeed;
            Rotate2DComponent.Play(com);
        }
        else if (state == 2)
        {
            float fduration = LuaRgsHelper.Get<float>(3);
            com.Wait(fduration);
        }
        else if (state == 3)
        {
            com.Stop();
        }
        return 0;
    }

    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int GO_SetSortedBehavior(IntPtr L)
    {
        // Adds a SortedBehavior if the object has none. This happens before the UIWidget check, so
        // the component stays even when the call returns early.
        GameObject go = LuaRgsHelper.GetGameObject(1);
        SortedBehavior comp = GCOptimize.X_GetComponent<SortedBehavior>(go);

        if (comp == null)
        {
            comp = go.AddComponent<SortedBehavior>();
        }

        GameObject frontgo = LuaRgsHelper.GetGameObject(2);
        // Slot 2 must be an object with a UIWidget. Without one, none of the optional settings in
        // slots 3 to 7 are applied.
        var widget = frontgo.GetComponent<UIWidget>();
        if (widget == null)
        {
            return 0;
        }

        comp.widgetInFrontOrder = widget;

        // Each optional setting overwrites the component field only when its slot holds an
        // argument, so earlier values persist otherwise.
        if (LuaRgsHelper.IsArg(3))
        {
            comp.adjust = LuaRgsHelper.Get<int>(3);
        }
        if (LuaRgsHelper.IsArg(4))
        {
            comp.adjustWhenLateUpdate = LuaRgsHelper.Get<bool>(4);
        }
        if (LuaRgsHelper.IsArg(5))
        {
            comp.fixedRQ = LuaRgsHelper.Get<int>(5);
        }
        if (LuaRgsHelper.IsArg(6))
        {
            comp.particleLayer = LuaRgsHelper.Get<int>(6);
        }
        if (LuaRgsHelper.IsArg(7))
        {
            comp.includedChildren = LuaRgsHelper.Get<bool>(7);
        }
        return 0;
    }
    #endregion
}
