// Stand-in of the app's configuration tables (Baidu.Meta.MCK.Config, Config.Protocol): a manager that keeps one object per table type.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Baidu.Meta.MCK.Config.Protocol
{
    /// <summary>One row or table of configuration data.</summary>
    public class ZData
    {
        public virtual List<ZData> GetList() => new List<ZData>();
    }

    /// <summary>Loading all tables: the stand-in has nothing to read, so it is done at once.</summary>
    public class LoadAllConfigOperation : CustomYieldInstruction
    {
        public string Path;
        public List<string> Delays;
        public override bool keepWaiting => false;
    }

    public interface IConfigManager
    {
        T GetConfig<T>() where T : ZData;
        LoadAllConfigOperation LoadAllConfig(string path, List<string> delays = null);
    }

    /// <summary>Keeps one object per table type; a table never set is created blank on first use.</summary>
    public class ConfigManager : IConfigManager
    {
        private readonly Dictionary<Type, ZData> tables = new Dictionary<Type, ZData>();

        public T GetConfig<T>() where T : ZData
        {
            if (!tables.TryGetValue(typeof(T), out var table))
            {
                table = typeof(T).GetConstructor(Type.EmptyTypes) == null ? null : (ZData)Activator.CreateInstance(typeof(T));
                tables[typeof(T)] = table;
            }
            return (T)table;
        }

        public void SetConfig<T>(T table) where T : ZData => tables[typeof(T)] = table;

        /// <summary>The loads asked for, newest last.</summary>
        public List<LoadAllConfigOperation> Loads { get; } = new List<LoadAllConfigOperation>();

        public LoadAllConfigOperation LoadAllConfig(string path, List<string> delays = null)
        {
            var load = new LoadAllConfigOperation { Path = path, Delays = delays };
            Loads.Add(load);
            return load;
        }
    }

    /// <summary>A list control filled from configuration rows: a copy of its row template (the child "Item") per row, placed first in row order, handed its row once the row's class exists.</summary>
    public class ListDataRender : MonoBehaviour
    {
        private readonly List<GameObject> rows = new List<GameObject>();
        private readonly List<(GameObject row, ZData data)> waiting = new List<(GameObject, ZData)>();
        public ZData Data { get; private set; }
        public GameObject SelectedItem { get; private set; }

        public void setData(ZData data)
        {
            Data = data;
            rows.ForEach(Destroy);
            rows.Clear();
            waiting.Clear();
            GameObject item = transform.Find("Item").gameObject;
            item.SetActive(false);
            foreach (ZData row in data.GetList())
            {
                GameObject copy = Instantiate(item, transform);
                copy.transform.SetSiblingIndex(rows.Count);
                copy.SetActive(true);
                rows.Add(copy);
                waiting.Add((copy, row));
            }
            Update();
        }

        // A row's class is made when the row is first active (the list shown): it takes its data then.
        void Update() => waiting.RemoveAll(w =>
        {
            object script = w.row.GetComponent<IScriptHost>()?.Script;
            script?.GetType().GetProperty("data")?.SetValue(script, w.data);
            return script != null;
        });

        public void SetSelectedItem(GameObject item) => SelectedItem = item;
    }
}

namespace Baidu.Meta.MCK.Config
{
    using Baidu.Meta.MCK.Config.Protocol;

    public static class ConfigManagerFactory
    {
        public static IConfigManager Create() => new ConfigManager();
    }

    /// <summary>A module's configuration: its own table manager, loaded with LoadAllConfig.</summary>
    public class ModuleConfigManager
    {
        public IConfigManager MainConfig { get; set; } = new ConfigManager();
        public LoadAllConfigOperation LoadAllConfig() => MainConfig.LoadAllConfig(null);
    }
}
