using System;
using System.Collections.Generic;

namespace Allabex.Core.DomainObjects
{
    /// <summary>
    /// Дерево: узлы верхнего уровня.
    /// </summary>
    public interface ITreeStruct<T>
    {
        /// <summary>
        /// Дочерние узлы.
        /// </summary>
        List<T> Leaves { get; }
    }

    /// <summary>
    /// Узел дерева (меню, панели инструментов, навигатора) со своими дочерними узлами.
    /// </summary>
    public interface ILeaf : ITreeStruct<ILeaf>
    {
        /// <summary>
        /// Код узла.
        /// </summary>
        string Code { get; }

        /// <summary>
        /// Текст узла.
        /// </summary>
        string Text { get; }
    }

    /// <summary>
    /// Узел дерева.
    /// </summary>
    [Serializable]
    public class Leaf : ILeaf
    {
        /// <summary>
        /// The list is created once and handed out by reference. Children are added through Leaves,
        /// which has no setter.
        /// </summary>
        private readonly List<ILeaf> m_leaves = new List<ILeaf>();

        public Leaf(string code, string text)
        {
            Code = code;
            Text = text;
        }

        public string Code { get; private set; }

        public string Text { get; private set; }

        public List<ILeaf> Leaves
        {
            get { return m_leaves; }
        }
    }
}
