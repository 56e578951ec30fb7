// Stand-in for the Unity engine (UnityEngine), which is not rebuilt here: the objects, the life cycle
// and the coroutines of the members the project calls, and the host's frame loop that runs them.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    // The host's own part: what Unity's player does between the scripts.
    public static class Engine
    {
        internal static List<GameObject> mRoots = new List<GameObject>();
        internal static List<Object> mToDestroy = new List<Object>();
        internal static volatile bool mQuit;
        // Unity's main thread: the one that runs the frames and makes the scene's objects.
        internal static Thread mMainThread;
        private static ConcurrentQueue<Action> mPosted = new ConcurrentQueue<Action>();

        // Runs an action on the main thread at the start of the next frame.
        public static void Post(Action action)
        {
            mPosted.Enqueue(action);
        }

        // One frame: posted actions, pending Starts, FixedUpdate, Update, coroutines, LateUpdate, then destroys.
        public static void Step()
        {
            mMainThread = Thread.CurrentThread;
            Time.BeginFrame();
            Action action;
            while (mPosted.TryDequeue(out action))
            {
                action();
            }
            foreach (MonoBehaviour mb in Behaviours())
            {
                if (!mb.mStarted && mb.isActiveAndEnabled)
                {
                    mb.mStarted = true;
                    mb.Send("Start");
                }
            }
            // FixedUpdate is sent exactly once per Step, however much time has passed; Unity calls
            // it zero or more times per frame to keep its fixed time step.
            SendAll("FixedUpdate");
            SendAll("Update");
            foreach (MonoBehaviour mb in Behaviours())
            {
                mb.StepCoroutines();
            }
            SendAll("LateUpdate");
            List<Object> dead = mToDestroy;
            mToDestroy = new List<Object>();
            foreach (Object obj in dead)
            {
                Object.DestroyImmediate(obj);
            }
        }

        private static void SendAll(string message)
        {
            foreach (MonoBehaviour mb in Behaviours())
            {
                if (mb.mStarted && mb.isActiveAndEnabled)
                {
                    mb.Send(message);
                }
            }
        }

        // Runs frames until Application.Quit().
        public static void Run()
        {
            while (!mQuit)
            {
                Step();
                Thread.Sleep(15);
            }
        }

        private static List<MonoBehaviour> Behaviours()
        {
            List<MonoBehaviour> list = new List<MonoBehaviour>();
            foreach (GameObject root in mRoots.ToArray())
            {
                root.Collect(list);
            }
            return list;
        }

        private static Dictionary<string, MethodInfo> mMethods = new Dictionary<string, MethodInfo>();

        // A method of the type or its bases, public or not, as Unity finds its messages.
        internal static MethodInfo FindMethod(Type type, string name)
        {
            string key = type.FullName + "." + name;
            MethodInfo method;
            if (!mMethods.TryGetValue(key, out method))
            {
                for (Type t = type; t != null && method == null; t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (m.Name == name)
                        {
                            method = m;
                            break;
                        }
                    }
                }
                mMethods[key] = method;
            }
            return method;
        }
    }

    public class Object
    {
        internal bool mDestroyed;

        public string name { get; set; }

        /// <summary>
        /// Gives just the name; Unity's Object.ToString adds the type in parentheses after the
        /// name.
        /// </summary>
        public override string ToString()
        {
            return name;
        }

        private static bool IsNull(Object obj)
        {
            return ReferenceEquals(obj, null) || obj.mDestroyed;
        }

        // Unity's null: a destroyed object equals null.
        public static bool operator ==(Object a, Object b)
        {
            if (IsNull(a) || IsNull(b))
            {
                return IsNull(a) && IsNull(b);
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static Object Instantiate(Object original)
        {
            if (Thread.CurrentThread != Engine.mMainThread)
            {
                throw new InvalidOperationException("Instantiate can only be called from the main thread.");
            }
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject copy = source.Clone(map);
            copy.name = source.name + "(Clone)";
            foreach (Object clone in map.Values)
            {
                if (clone is Component)
                {
                    ((Component)clone).Remap(map);
                }
            }
            Engine.mRoots.Add(copy);
            copy.EnterScene();
            return map[original];
        }

        public static void Destroy(Object obj)
        {
            Engine.mToDestroy.Add(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (IsNull(obj))
            {
                return;
            }
            GameObject go = obj as GameObject;
            if (go != null)
            {
                go.Kill();
                return;
            }
            Component component = (Component)obj;
            component.Kill();
            component.gameObject.mComponents.Remove(component);
        }

        /// <summary>
        /// Does nothing in this stub; in Unity it keeps the target's root object alive when another
        /// scene is loaded.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }

        internal Object CloneFields()
        {
            return (Object)MemberwiseClone();
        }
    }

    public class GameObject : Object
    {
        internal List<Component> mComponents = new List<Component>();
        internal bool mActiveSelf = true;
        internal bool mInScene;
        private Transform mTransform;

        public string tag = "Untagged";

        public GameObject(string name) : this(name, true)
        {
            Engine.mMainThread = Thread.CurrentThread;
            Engine.mRoots.Add(this);
        }

        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            mInScene = inScene;
            mTransform = new Transform();
            mTransform.mGameObject = this;
            mComponents.Add(mTransform);
        }

        public Transform transform
        {
            get { return mTransform; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public bool activeSelf
        {
            get { return mActiveSelf; }
        }

        public bool activeInHierarchy
        {
            get { return mActiveSelf && (mTransform.parent == null || mTransform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (mActiveSelf == value)
            {
                return;
            }
            bool was = activeInHierarchy;
            mActiveSelf = value;
            if (mInScene && was != activeInHierarchy)
            {
                Activate(value);
            }
        }

        private void Activate(bool on)
        {
            foreach (Component component in mComponents.ToArray())
            {
                Behaviour behaviour = component as Behaviour;
                if (behaviour == null)
                {
                    continue;
                }
                if (on)
                {
                    behaviour.Awaken();
                }
                else
                {
                    behaviour.Disable();
                    if (behaviour is MonoBehaviour)
                    {
                        ((MonoBehaviour)behaviour).StopAllCoroutines();
                    }
                }
            }
            foreach (Transform child in mTransform.mChildren.ToArray())
            {
                if (child.gameObject.mActiveSelf)
                {
                    child.gameObject.Activate(on);
                }
            }
        }

        // Puts an instantiated hierarchy into the scene and wakes its active components.
        internal void EnterScene()
        {
            mInScene = true;
            foreach (Transform child in mTransform.mChildren)
            {
                child.gameObject.EnterScene();
            }
            if (mTransform.parent == null && mActiveSelf)
            {
                Activate(true);
            }
        }

        public static GameObject Find(string name)
        {
            foreach (GameObject root in Engine.mRoots.ToArray())
            {
                GameObject found = root.FindActive(name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        private GameObject FindActive(string name)
        {
            if (!mActiveSelf)
            {
                return null;
            }
            string path = mTransform.Path();
            if (path == name || path.EndsWith("/" + name))
            {
                return this;
            }
            foreach (Transform child in mTransform.mChildren.ToArray())
            {
                GameObject found = child.gameObject.FindActive(name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        public T GetComponent<T>()
        {
            foreach (Component component in mComponents)
            {
                if (component is T && !component.mDestroyed)
                {
                    return (T)(object)component;
                }
            }
            return default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> list = new List<T>();
            CollectComponents(list, includeInactive);
            return list.ToArray();
        }

        private void CollectComponents<T>(List<T> list, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return;
            }
            foreach (Component component in mComponents)
            {
                if (component is T)
                {
                    list.Add((T)(object)component);
                }
            }
            foreach (Transform child in mTransform.mChildren)
            {
                child.gameObject.CollectComponents(list, includeInactive);
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            Component component = (Component)Activator.CreateInstance(componentType, true);
            component.mGameObject = this;
            mComponents.Add(component);
            if (mInScene && activeInHierarchy && component is Behaviour)
            {
                ((Behaviour)component).Awaken();
            }
            return component;
        }

        // Calls the method of that name, public or not, on every component of the object;
        // the value of a method of several parameters is the array of its arguments.
        public void SendMessage(string methodName, object value = null)
        {
            // A name that no component has is skipped silently, whereas Unity's SendMessage by
            // default logs an error that the message had no receiver.
            foreach (Component component in mComponents.ToArray())
            {
                component.Send(methodName, value);
            }
        }

        internal void Collect(List<MonoBehaviour> list)
        {
            foreach (Component component in mComponents)
            {
                if (component is MonoBehaviour && !component.mDestroyed)
                {
                    list.Add((MonoBehaviour)component);
                }
            }
            foreach (Transform child in mTransform.mChildren)
            {
                child.gameObject.Collect(list);
            }
        }

        internal GameObject Clone(Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(name, false);
            copy.mActiveSelf = mActiveSelf;
            copy.tag = tag;
            map[this] = copy;
            map[mTransform] = copy.mTransform;
            copy.mTransform.localPosition = mTransform.localPosition;
            copy.mTransform.localScale = mTransform.localScale;
            foreach (Component component in mComponents)
            {
                if (component != mTransform && !component.mDestroyed)
                {
                    Component clone = component.CloneFor(copy);
                    copy.mComponents.Add(clone);
                    map[component] = clone;
                }
            }
            foreach (Transform child in mTransform.mChildren)
            {
                child.gameObject.Clone(map).mTransform.parent = copy.mTransform;
            }
            return copy;
        }

        internal void Kill()
        {
            foreach (Transform child in mTransform.mChildren.ToArray())
            {
                child.gameObject.Kill();
            }
            foreach (Component component in mComponents.ToArray())
            {
                component.Kill();
            }
            mDestroyed = true;
            mTransform.parent = null;
        }
    }

    public class Component : Object
    {
        internal GameObject mGameObject;

        public GameObject gameObject
        {
            get { return mGameObject; }
        }

        public Transform transform
        {
            get { return mGameObject.transform; }
        }

        public bool CompareTag(string tag)
        {
            return mGameObject.tag == tag;
        }

        public T GetComponent<T>()
        {
            return mGameObject.GetComponent<T>();
        }

        internal virtual void Kill()
        {
            mDestroyed = true;
        }

        internal Component CloneFor(GameObject owner)
        {
            Component clone = (Component)CloneFields();
            clone.mGameObject = owner;
            clone.Reset();
            return clone;
        }

        internal virtual void Reset()
        {
        }

        // Points the copied fields that referred into the original hierarchy at the copies.
        internal void Remap(Dictionary<Object, Object> map)
        {
            for (Type t = GetType(); t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    Object value = field.GetValue(this) as Object;
                    Object copy;
                    if (!ReferenceEquals(value, null) && map.TryGetValue(value, out copy))
                    {
                        field.SetValue(this, copy);
                    }
                }
            }
        }

        internal object Send(string methodName, object value = null)
        {
            MethodInfo method = Engine.FindMethod(GetType(), methodName);
            if (method == null)
            {
                return null;
            }
            try
            {
                int count = method.GetParameters().Length;
                return method.Invoke(this, count == 0 ? null : count == 1 ? new[] { value } : (object[])value);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }
    }

    public class Transform : Component
    {
        internal List<Transform> mChildren = new List<Transform>();
        private Transform mParent;

        public Vector3 localPosition;
        public Vector3 localScale = new Vector3(1, 1, 1);

        public Vector3 position
        {
            // Adds up the parents' local positions only; Unity's Transform.position also applies
            // each parent's rotation and scale, so a parent at scale 2 doubles a child's offset in
            // Unity but not here.
            get { return mParent == null ? localPosition : mParent.position + localPosition; }
        }

        public Transform parent
        {
            get { return mParent; }
            set
            {
                if (mParent != null)
                {
                    mParent.mChildren.Remove(this);
                }
                else
                {
                    Engine.mRoots.Remove(gameObject);
                }
                mParent = value;
                if (value != null)
                {
                    value.mChildren.Add(this);
                }
                else if (gameObject.mInScene && !gameObject.mDestroyed)
                {
                    Engine.mRoots.Add(gameObject);
                }
            }
        }

        // Finds a child by its path below this transform, inactive ones too.
        public Transform Find(string path)
        {
            Transform current = this;
            foreach (string part in path.Split('/'))
            {
                current = current.mChildren.Find(child => child.gameObject.name == part);
                if (current == null)
                {
                    return null;
                }
            }
            return current;
        }

        internal string Path()
        {
            return mParent == null ? gameObject.name : mParent.Path() + "/" + gameObject.name;
        }
    }

    public class Behaviour : Component
    {
        private bool mEnabled = true;
        internal bool mAwoken;
        internal bool mOnEnableCalled;

        public bool enabled
        {
            get { return mEnabled; }
            set
            {
                mEnabled = value;
                if (!value)
                {
                    Disable();
                }
                else if (mAwoken && gameObject.activeInHierarchy)
                {
                    Awaken();
                }
            }
        }

        public bool isActiveAndEnabled
        {
            get { return mEnabled && mAwoken && !mDestroyed && gameObject.activeInHierarchy; }
        }

        // Awake once, then OnEnable when enabled.
        internal void Awaken()
        {
            if (!mAwoken)
            {
                mAwoken = true;
                Send("Awake");
            }
            if (mEnabled && !mOnEnableCalled && !mDestroyed && gameObject.activeInHierarchy)
            {
                mOnEnableCalled = true;
                Send("OnEnable");
            }
        }

        internal void Disable()
        {
            if (mOnEnableCalled)
            {
                mOnEnableCalled = false;
                Send("OnDisable");
            }
        }

        internal override void Kill()
        {
            Disable();
            if (mAwoken)
            {
                Send("OnDestroy");
            }
            base.Kill();
        }

        internal override void Reset()
        {
            mAwoken = false;
            mOnEnableCalled = false;
        }
    }

    public sealed class Coroutine
    {
        internal IEnumerator mRoutine;
        internal string mName;
        internal bool mDone;
        private object mWait;
        private int mFrame;

        internal bool Ready
        {
            get
            {
                if (mWait is WWW)
                {
                    return ((WWW)mWait).isDone;
                }
                if (mWait is Coroutine)
                {
                    return ((Coroutine)mWait).mDone;
                }
                // Any other yielded value, whether null or an instruction object, resumes on the
                // next frame; Unity waits out WaitForSeconds, WaitForEndOfFrame and the like as
                // their types say.
                return Time.frameCount > mFrame;
            }
        }

        internal void MoveNext()
        {
            try
            {
                if (!mRoutine.MoveNext())
                {
                    mDone = true;
                    return;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                mDone = true;
                return;
            }
            mWait = mRoutine.Current;
            mFrame = Time.frameCount;
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool mStarted;
        private List<Coroutine> mCoroutines = new List<Coroutine>();

        // Runs the routine to its first yield at once; the engine steps it each frame.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return StartCoroutine(routine, null);
        }

        public Coroutine StartCoroutine(string methodName, object value = null)
        {
            return StartCoroutine((IEnumerator)Send(methodName, value), methodName);
        }

        private Coroutine StartCoroutine(IEnumerator routine, string name)
        {
            Coroutine coroutine = new Coroutine { mRoutine = routine, mName = name };
            mCoroutines.Add(coroutine);
            coroutine.MoveNext();
            return coroutine;
        }

        public void StopCoroutine(string methodName)
        {
            foreach (Coroutine coroutine in mCoroutines)
            {
                if (coroutine.mName == methodName)
                {
                    coroutine.mDone = true;
                }
            }
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine coroutine in mCoroutines)
            {
                coroutine.mDone = true;
            }
        }

        internal void StepCoroutines()
        {
            if (!mDestroyed && gameObject.activeInHierarchy)
            {
                foreach (Coroutine coroutine in mCoroutines.ToArray())
                {
                    if (!coroutine.mDone && coroutine.Ready)
                    {
                        coroutine.MoveNext();
                    }
                }
            }
            mCoroutines.RemoveAll(coroutine => coroutine.mDone);
        }

        internal override void Kill()
        {
            StopAllCoroutines();
            base.Kill();
        }

        internal override void Reset()
        {
            base.Reset();
            mStarted = false;
            mCoroutines = new List<Coroutine>();
        }
    }
}
