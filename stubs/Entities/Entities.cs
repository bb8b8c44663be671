// Stand-in for Unity.Entities (old injection API): World, EntityManager, ComponentSystem with [Inject] filter groups and
// PostUpdateCommands, GameObjectEntity, ComponentDataWrapper<T>; plus the near-empty Unity.Collections/Jobs/Burst/Transforms.
// Engine.Load creates World.Active with the systems of the loaded assemblies; Engine.Frame calls World.Active.Update().
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Unity.Entities {
    public interface IComponentData { }

    public struct Entity {
        public int Index, Version;
        public static Entity Null => default;
        public static bool operator ==(Entity a, Entity b) => a.Index == b.Index && a.Version == b.Version;
        public static bool operator !=(Entity a, Entity b) => !(a == b);
        public override bool Equals(object o) => o is Entity e && this == e;
        public override int GetHashCode() => Index * 397 ^ Version;
        public override string ToString() => $"Entity({Index}:{Version})";
    }

    public struct ComponentType {
        public Type type;
        public static ComponentType Create<T>() => new ComponentType { type = typeof(T) };
        public static implicit operator ComponentType(Type t) => new ComponentType { type = t };
    }

    public sealed class InjectAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public sealed class UpdateBeforeAttribute : Attribute { public Type SystemType; public UpdateBeforeAttribute(Type systemType) { SystemType = systemType; } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public sealed class UpdateAfterAttribute : Attribute { public Type SystemType; public UpdateAfterAttribute(Type systemType) { SystemType = systemType; } }
    public sealed class UpdateInGroupAttribute : Attribute { public Type GroupType; public UpdateInGroupAttribute(Type groupType) { GroupType = groupType; } }
    public sealed class DisableAutoCreationAttribute : Attribute { }

    public abstract class ScriptBehaviourManager {
        internal World world;
        protected virtual void OnCreateManager() { }
        internal void Created() => OnCreateManager();
    }

    public class World {
        public static World Active { get; set; }
        public string Name;
        readonly Dictionary<Type, ScriptBehaviourManager> managers = new Dictionary<Type, ScriptBehaviourManager>();
        List<ComponentSystemBase> systems = new List<ComponentSystemBase>();
        public World(string name) { Name = name; }
        public T GetOrCreateManager<T>() where T : ScriptBehaviourManager => (T)GetOrCreateManager(typeof(T));
        public ScriptBehaviourManager GetOrCreateManager(Type t) {
            if (managers.TryGetValue(t, out var m)) return m;
            m = (ScriptBehaviourManager)Activator.CreateInstance(t, true);
            m.world = this; managers[t] = m;
            if (m is ComponentSystemBase s) { systems.Add(s); systems = Sort(systems); }
            m.Created();
            return m;
        }
        public T GetExistingManager<T>() where T : ScriptBehaviourManager => managers.TryGetValue(typeof(T), out var m) ? (T)m : null;
        public void Update() { foreach (var s in systems.ToArray()) s.Run(); }

        internal static World CreateWithSystems(Assembly[] assemblies) {
            var w = Active = new World("Default World");
            foreach (var t in assemblies.SelectMany(a => a.GetTypes()).OrderBy(t => t.FullName))
                if (typeof(ComponentSystemBase).IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters
                    && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    && !t.IsDefined(typeof(DisableAutoCreationAttribute), false))
                    w.GetOrCreateManager(t);
            return w;
        }

        // Topological order from UpdateBefore/UpdateAfter; a group's constraints apply to its members, and a constraint on a group
        // applies to all of its members. Player-loop phases and unknown types are ignored. Ties keep name order.
        static List<ComponentSystemBase> Sort(List<ComponentSystemBase> list) {
            list = list.OrderBy(s => s.GetType().FullName).ToList();
            bool InGroup(Type t, Type g) => t.GetCustomAttributes<UpdateInGroupAttribute>().Any(a => a.GroupType == g || InGroup(a.GroupType, g));
            IEnumerable<ComponentSystemBase> Members(Type x) => list.Where(s => s.GetType() == x || InGroup(s.GetType(), x));
            IEnumerable<Attribute> Rules(Type t) => t.GetCustomAttributes().Concat(t.GetCustomAttributes<UpdateInGroupAttribute>().SelectMany(a => Rules(a.GroupType)));
            var after = list.ToDictionary(s => s, s => new HashSet<ComponentSystemBase>());
            foreach (var s in list)
                foreach (var r in Rules(s.GetType())) {
                    if (r is UpdateBeforeAttribute b) foreach (var m in Members(b.SystemType)) { if (m != s) after[m].Add(s); }
                    if (r is UpdateAfterAttribute a) foreach (var m in Members(a.SystemType)) { if (m != s) after[s].Add(m); }
                }
            var result = new List<ComponentSystemBase>();
            while (list.Count > 0) {
                var next = list.FirstOrDefault(s => !after[s].Any(list.Contains)) ?? list[0];
                list.Remove(next); result.Add(next);
            }
            return result;
        }
    }

    public class EntityManager : ScriptBehaviourManager {
        internal sealed class Data { public int version = 1; public GameObject go; public readonly Dictionary<Type, object> comps = new Dictionary<Type, object>(); }
        internal readonly List<Data> slots = new List<Data>();
        public Entity CreateEntity(params ComponentType[] types) {
            // Indices are never reused here: each entity takes the next slot with Version 1, and a
            // destroyed slot stays null for good. Unity instead hands freed indices out again with
            // a raised Version.
            var e = new Entity { Index = slots.Count, Version = 1 };
            slots.Add(new Data());
            foreach (var t in types) AddComponent(e, t);
            return e;
        }
        public bool Exists(Entity e) => e.Index >= 0 && e.Index < slots.Count && slots[e.Index] != null && slots[e.Index].version == e.Version;
        Data Get(Entity e) => Exists(e) ? slots[e.Index] : throw new ArgumentException(e + " does not exist");
        internal static bool Has(Data d, Type t) => d.comps.ContainsKey(t) || typeof(Component).IsAssignableFrom(t) && d.go != null && d.go.GetComponent(t) != null;
        public bool HasComponent<T>(Entity e) => HasComponent(e, typeof(T));
        public bool HasComponent(Entity e, ComponentType t) => Exists(e) && Has(slots[e.Index], t.type);
        public T GetComponentData<T>(Entity e) where T : struct, IComponentData =>
            Get(e).comps.TryGetValue(typeof(T), out var v) ? (T)v : throw new ArgumentException(e + " has no " + typeof(T).Name);
        public void SetComponentData<T>(Entity e, T value) where T : struct, IComponentData {
            var d = Get(e);
            if (!d.comps.ContainsKey(typeof(T))) throw new ArgumentException(e + " has no " + typeof(T).Name);
            d.comps[typeof(T)] = value;
        }
        /// <summary>
        /// Replaces the value when the entity already has the component, where Unity throws
        /// instead.
        /// </summary>
        public void AddComponentData<T>(Entity e, T value) where T : struct, IComponentData => Get(e).comps[typeof(T)] = value;
        /// <summary>
        /// A component the entity already has is kept as it is, where Unity throws. A missing one
        /// is created with Activator.CreateInstance.
        /// </summary>
        public void AddComponent(Entity e, ComponentType t) { var d = Get(e); if (!d.comps.ContainsKey(t.type)) d.comps[t.type] = Activator.CreateInstance(t.type); }
        public void RemoveComponent<T>(Entity e) => RemoveComponent(e, typeof(T));
        public void RemoveComponent(Entity e, ComponentType t) => Get(e).comps.Remove(t.type);
        /// <summary>
        /// An entity that does not exist is ignored in this stub, while Unity throws for it.
        /// </summary>
        public void DestroyEntity(Entity e) { if (Exists(e)) slots[e.Index] = null; }
        public T GetComponentObject<T>(Entity e) where T : Component => Get(e).go?.GetComponent<T>();
    }

    public class EntityCommandBuffer {
        readonly List<Action<EntityManager>> commands = new List<Action<EntityManager>>();
        Entity created;
        public void CreateEntity() => commands.Add(m => created = m.CreateEntity());
        public void AddComponent<T>(T component) where T : struct, IComponentData => commands.Add(m => m.AddComponentData(created, component));
        public void AddComponent<T>(Entity e, T component) where T : struct, IComponentData => commands.Add(m => m.AddComponentData(e, component));
        public void SetComponent<T>(Entity e, T component) where T : struct, IComponentData => commands.Add(m => m.SetComponentData(e, component));
        public void RemoveComponent<T>(Entity e) => commands.Add(m => m.RemoveComponent<T>(e));
        public void DestroyEntity(Entity e) => commands.Add(m => m.DestroyEntity(e));
        internal void Playback(EntityManager m) {
            // Each failing command is logged and playback goes on with the next one, unlike Unity,
            // whose playback throws at the failing command.
            foreach (var c in commands) try { c(m); } catch (Exception ex) { Debug.LogException(ex); }
            commands.Clear();
        }
    }

    interface IInjectedArray { void Init(List<Entity> entities, EntityManager manager); }
    public struct EntityArray : IInjectedArray {
        List<Entity> e;
        void IInjectedArray.Init(List<Entity> entities, EntityManager m) { e = entities; }
        public int Length => e.Count;
        public Entity this[int i] => e[i];
    }
    public struct GameObjectArray : IInjectedArray {
        List<Entity> e; EntityManager m;
        void IInjectedArray.Init(List<Entity> entities, EntityManager manager) { e = entities; m = manager; }
        public int Length => e.Count;
        public GameObject this[int i] => m.slots[e[i].Index].go;
    }
    public struct ComponentArray<T> : IInjectedArray where T : Component {
        List<Entity> e; EntityManager m;
        void IInjectedArray.Init(List<Entity> entities, EntityManager manager) { e = entities; m = manager; }
        public int Length => e.Count;
        public T this[int i] => m.GetComponentObject<T>(e[i]);
    }
    public struct ComponentDataArray<T> : IInjectedArray where T : struct, IComponentData {
        List<Entity> e; EntityManager m;
        void IInjectedArray.Init(List<Entity> entities, EntityManager manager) { e = entities; m = manager; }
        public int Length => e.Count;
        public T this[int i] { get => m.GetComponentData<T>(e[i]); set => m.SetComponentData(e[i], value); }
    }
    public struct SubtractiveComponent<T> { }

    public abstract class ComponentSystemBase : ScriptBehaviourManager {
        sealed class Group { public FieldInfo field; public Type[] all, none; }
        List<Group> groups;
        List<FieldInfo> managerFields;
        bool running;
        public bool Enabled { get; set; } = true;
        protected EntityManager EntityManager => world.GetOrCreateManager<EntityManager>();
        protected virtual void OnStartRunning() { }
        protected virtual void OnStopRunning() { }
        internal abstract void Run();

        static Type Arg(Type t) => t.IsGenericType ? t.GetGenericArguments()[0] : null;
        void Scan() {
            groups = new List<Group>(); managerFields = new List<FieldInfo>();
            for (var t = GetType(); t != typeof(ComponentSystemBase); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (f.IsDefined(typeof(InjectAttribute))) {
                        if (f.FieldType == typeof(EntityManager)) { managerFields.Add(f); continue; }
                        var fs = f.FieldType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                        Type Def(FieldInfo x) => x.FieldType.IsGenericType ? x.FieldType.GetGenericTypeDefinition() : null;
                        groups.Add(new Group {
                            field = f,
                            all = fs.Where(x => Def(x) == typeof(ComponentArray<>) || Def(x) == typeof(ComponentDataArray<>)).Select(x => Arg(x.FieldType))
                                .Concat(fs.Where(x => x.FieldType == typeof(GameObjectArray)).Select(x => typeof(Transform))).ToArray(),
                            none = fs.Where(x => Def(x) == typeof(SubtractiveComponent<>)).Select(x => Arg(x.FieldType)).ToArray()
                        });
                    }
        }

        // Refills every injected group; true when the system should run (no groups, or one that is not empty).
        internal bool Inject() {
            if (groups == null) Scan();
            var m = EntityManager;
            foreach (var f in managerFields) f.SetValue(this, m);
            bool any = groups.Count == 0;
            foreach (var g in groups) {
                var ents = new List<Entity>();
                for (int i = 0; i < m.slots.Count; i++) {
                    var d = m.slots[i];
                    if (d != null && g.all.All(t => EntityManager.Has(d, t)) && !g.none.Any(t => EntityManager.Has(d, t))) ents.Add(new Entity { Index = i, Version = d.version });
                }
                any |= ents.Count > 0;
                object box = Activator.CreateInstance(g.field.FieldType);
                foreach (var f in g.field.FieldType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
                    if (f.Name == "Length" && f.FieldType == typeof(int)) f.SetValue(box, ents.Count);
                    else if (typeof(IInjectedArray).IsAssignableFrom(f.FieldType)) { var a = (IInjectedArray)Activator.CreateInstance(f.FieldType); a.Init(ents, m); f.SetValue(box, a); }
                }
                g.field.SetValue(this, box);
            }
            return any;
        }

        internal bool Running(bool run) {
            if (run != running) { running = run; if (run) OnStartRunning(); else OnStopRunning(); }
            return run;
        }
    }

    public abstract class ComponentSystem : ComponentSystemBase {
        protected EntityCommandBuffer PostUpdateCommands { get; private set; }
        protected abstract void OnUpdate();
        internal override void Run() {
            if (!Running(Enabled && Inject())) return;
            PostUpdateCommands = new EntityCommandBuffer();
            try { OnUpdate(); } catch (Exception e) { Debug.LogException(e); }
            PostUpdateCommands.Playback(EntityManager);
        }
    }

    // OnEnable makes an entity whose components are the GameObject's components plus the data of its wrappers;
    // OnDisable (also on destroy) keeps the wrappers' latest data and destroys the entity.
    [DisallowMultipleComponent]
    public class GameObjectEntity : MonoBehaviour {
        Entity entity;
        public Entity Entity => entity;
        public EntityManager EntityManager => World.Active?.GetExistingManager<EntityManager>();
        void OnEnable() {
            var m = World.Active.GetOrCreateManager<EntityManager>();
            entity = m.CreateEntity();
            m.slots[entity.Index].go = gameObject;
            foreach (var w in GetComponents<ComponentDataWrapperBase>()) w.Apply(m, entity);
        }
        void OnDisable() {
            var m = EntityManager;
            if (m != null && m.Exists(entity)) {
                foreach (var w in GetComponents<ComponentDataWrapperBase>()) w.Save(m, entity);
                m.DestroyEntity(entity);
            }
            entity = Entity.Null;
        }
    }

    [RequireComponent(typeof(GameObjectEntity))]
    public abstract class ComponentDataWrapperBase : MonoBehaviour {
        internal abstract void Apply(EntityManager m, Entity e);
        internal abstract void Save(EntityManager m, Entity e);
        internal bool Target(out EntityManager m, out Entity e) {
            var g = GetComponent<GameObjectEntity>();
            m = g != null ? g.EntityManager : null; e = g != null ? g.Entity : Entity.Null;
            return m != null && m.Exists(e);
        }
        protected virtual void OnEnable() { if (Target(out var m, out var e)) Apply(m, e); }
    }

    // Value reads and writes the entity's data while the entity exists, the serialized copy otherwise.
    public class ComponentDataWrapper<T> : ComponentDataWrapperBase where T : struct, IComponentData {
        [SerializeField] T m_SerializedData;
        public T Value {
            get => Target(out var m, out var e) && m.HasComponent<T>(e) ? m.GetComponentData<T>(e) : m_SerializedData;
            set { m_SerializedData = value; if (Target(out var m, out var e)) m.AddComponentData(e, value); }
        }
        internal override void Apply(EntityManager m, Entity e) { if (!m.HasComponent<T>(e)) m.AddComponentData(e, m_SerializedData); }
        internal override void Save(EntityManager m, Entity e) { if (m.HasComponent<T>(e)) m_SerializedData = m.GetComponentData<T>(e); }
    }
}

// Namespaces the game's files import without using anything from them.
namespace Unity.Collections { internal static class Placeholder { } }
namespace Unity.Jobs { internal static class Placeholder { } }
namespace Unity.Burst { internal static class Placeholder { } }
namespace Unity.Transforms { internal static class Placeholder { } }
