// Stand-in of the Addressables operation handle: completes on a later frame, usable in coroutines and with Completed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus
    {
        None,
        Succeeded,
        Failed
    }

    public struct AsyncOperationHandle<TObject> : IEnumerator
    {
        readonly AssetOperation<TObject> op;

        internal AsyncOperationHandle(AssetOperation<TObject> op)
        {
            this.op = op;
        }

        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add => op.AddCompleted(value);
            remove => op.Callbacks.Remove(value);
        }

        public TObject Result => op == null ? default : op.Result;
        public AsyncOperationStatus Status => op == null ? AsyncOperationStatus.None : op.Status;
        public bool IsDone => op != null && op.Status != AsyncOperationStatus.None;

        object IEnumerator.Current => null;

        bool IEnumerator.MoveNext()
        {
            return !IsDone;
        }

        void IEnumerator.Reset()
        {
        }
    }

    // The shared state behind the handles of one load.
    internal class AssetOperation<TObject>
    {
        internal readonly List<Action<AsyncOperationHandle<TObject>>> Callbacks = new List<Action<AsyncOperationHandle<TObject>>>();
        internal readonly TaskCompletionSource<TObject> Source = new TaskCompletionSource<TObject>();
        internal TObject Result;
        internal AsyncOperationStatus Status;

        internal AsyncOperationHandle<TObject> Handle => new AsyncOperationHandle<TObject>(this);

        internal void AddCompleted(Action<AsyncOperationHandle<TObject>> callback)
        {
            if (Status == AsyncOperationStatus.None)
            {
                Callbacks.Add(callback);
            }
            else
            {
                EngineLoop.Post(() => callback?.Invoke(Handle));
            }
        }

        internal void Complete(TObject result, bool succeeded)
        {
            Result = result;
            Status = succeeded ? AsyncOperationStatus.Succeeded : AsyncOperationStatus.Failed;
            Source.TrySetResult(result);
            var callbacks = Callbacks.ToArray();
            Callbacks.Clear();
            foreach (var callback in callbacks)
            {
                try
                {
                    callback?.Invoke(Handle);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
