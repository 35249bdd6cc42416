/*
 * Wraps a private List of scene nodes behind ICollection and adds a bounds-checked indexer; every
 * other member forwards to the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnleashedEngine2D.GameScene.SceneNodes;

namespace UnleashedEngine2D.GameScene
{
    public class SceneNodeCollection : ICollection<UeSceneNode>
    {
        private readonly List<UeSceneNode> SceneObjects = new List<UeSceneNode>();

        public UeSceneNode this[int index]
        {
            get
            {
                // Valid indices run from 0 to Count-1; on an empty collection every index throws
                // ArgumentOutOfRangeException.
                if (index < 0 || index > this.SceneObjects.Count - 1)
                {
                    throw new ArgumentOutOfRangeException("index");
                }
                return this.SceneObjects[index];
            }
            set
            {
                if (index < 0 || index > this.SceneObjects.Count - 1)
                {
                    throw new ArgumentOutOfRangeException("index");
                }
                this.SceneObjects[index] = value;
            }
        } 

        #region C

        #region ICollection<UeSceneNode> Members

        /// <summary>
        /// Duplicates and null are stored as given; parent links are not touched here but in
        /// UeSceneNode.AddChildren.
        /// </summary>
        public void Add(UeSceneNode item)
        {
            this.SceneObjects.Add(item);
        }

        public void Clear()
        {
            this.SceneObjects.Clear();
        }

        public bool Contains(UeSceneNode item)
        {
            return this.SceneObjects.Contains(item);
        }

        public void CopyTo(UeSceneNode[] array, int arrayIndex)
        {
            this.SceneObjects.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return this.SceneObjects.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool Remove(UeSceneNode item)
        {
            // Removes only the first matching occurrence and returns false when the node is
            // absent.
            return this.SceneObjects.Remove(item);
        }

        #endregion

        #region IEnumerable<UeSceneNode> Members

        public IEnumerator<UeSceneNode> GetEnumerator()
        {
            // The list's own enumerator is returned, so adding or removing nodes during a foreach
            // makes the next MoveNext throw InvalidOperationException.
            return this.SceneObjects.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.SceneObjects.GetEnumerator();
        }

        #endregion

        #endregion
        
    }
}
