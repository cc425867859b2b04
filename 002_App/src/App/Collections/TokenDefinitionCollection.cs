using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Definitions;
using Xml;
using StringExtensions = ComponentExtensions.StringExtensions;

namespace App.Collections
{
    /// <summary>
    /// The token definitions an object definition declares or inherits, in the order its process
    /// editors list them. Tokens are written with the definition only by the definition that owns
    /// them; inherited tokens stay with their owner.
    /// </summary>
    internal class TokenDefinitionCollection : IEnumerable<TokenDefinition>
    {
        public const string XmlElementName = "Tokens";
        private const string DefaultTokenName = "Token";
        private readonly Storage.ObjectDefinition owner;
        private readonly List<TokenDefinition> tokens = new List<TokenDefinition>();

        public TokenDefinitionCollection(Storage.ObjectDefinition owner)
        {
            this.owner = owner;
        }

        public Storage.ObjectDefinition Owner => owner;

        public int Count => tokens.Count;

        public TokenDefinition this[int index] => tokens[index];

        public bool Contains(TokenDefinition token) => tokens.Contains(token);

        public int IndexOf(TokenDefinition token) => tokens.IndexOf(token);

        public IEnumerator<TokenDefinition> GetEnumerator() => tokens.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => tokens.GetEnumerator();

        public void Add(TokenDefinition token)
        {
            Insert(tokens.Count, token);
        }

        public void Insert(int index, TokenDefinition token)
        {
            if (token == null)
                throw new ArgumentNullException("token");
            tokens.Insert(index, token);
        }

        public void RemoveAt(int index)
        {
            tokens.RemoveAt(index);
        }

        public bool Remove(TokenDefinition token)
        {
            int index = tokens.IndexOf(token);
            if (index < 0)
                return false;
            RemoveAt(index);
            return true;
        }

        public void ReplaceItem(int index, TokenDefinition token)
        {
            if (token == null)
                throw new ArgumentNullException("token");
            tokens[index] = token;
        }

        /// <summary>
        /// Creates a token owned by the definition, under a name unique in the definition, and
        /// appends it.
        /// </summary>
        public TokenDefinition AddNew()
        {
            TokenDefinition token = TokenDefinition.Create(owner.GetUniqueName(DefaultTokenName, true), owner);
            Add(token);
            return token;
        }

        /// <summary>The first token whose name matches without regard to case, or null.</summary>
        public TokenDefinition Find(string name)
        {
            return Named(name).FirstOrDefault();
        }

        /// <summary>Every token whose name matches without regard to case, in list order.</summary>
        public IEnumerable<TokenDefinition> FindAll(string name)
        {
            return Named(name).ToList();
        }

        /// <summary>
        /// Lazily lists the tokens whose name matches without regard to case, then the default
        /// token when the name is its name (it is found by name, though the list does not hold it).
        /// </summary>
        public IEnumerable<TokenDefinition> Named(string name)
        {
            if (name == null)
                yield break;
            foreach (TokenDefinition token in tokens)
            {
                if (StringExtensions.IsSameIgnoreCaseAlt(token.Name, name))
                    yield return token;
            }
            if (StringExtensions.IsSameIgnoreCaseAlt(TokenDefinition.DefaultTokenTypeName, name))
                yield return TokenDefinition.GetDefinition(owner.Context);
        }

        /// <summary>
        /// Writes the tokens the definition owns; nothing is written when it owns none.
        /// </summary>
        public void WriteXml(XmlWriter writer, ItemsDocumentWriter documentWriter)
        {
            List<TokenDefinition> owned = tokens.Where(token => token.IsOwnedBy(owner)).ToList();
            if (owned.Count == 0)
                return;
            writer.WriteStartElement(XmlElementName);
            foreach (TokenDefinition token in owned)
                token.WriteXml(writer, documentWriter);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads a Tokens element; each Token child is created in this collection before its
        /// content is read.
        /// </summary>
        public bool TryReadXml(XmlReader reader, XmlReadContext context)
        {
            return XmlFormatter.ReadSimpleElement(reader, XmlElementName, null, tokenReader => TokenDefinition.CreateFromXml(tokenReader, context, owner) != null);
        }
    }
}
