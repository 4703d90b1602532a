// Stand-in for the host: the services the module asks the host for (Quest.Schema.Common.Interfaces
// GlobalServices, SchemaService) and the T-SQL parsing ones (Quest.Schema.Common.Interfaces.Parser
// ParserService and QName, Quest.Schema.Common.Parser ScriptUtils), which hand on to
// Microsoft.SqlServer.TransactSql.ScriptDom.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Quest.Schema.Common.Interfaces.Messaging;
using Quest.Shared;

namespace Quest.Shared
{
	public enum ProviderPlatforms
	{
		/// <summary>The newest SQL Server the host knows.</summary>
		Default,
		LQMSSQL = Default,
		Sql2005,
	}
}

namespace Quest.Schema.Common.Interfaces.Parser
{
	/// <summary>A possibly qualified name as written in a script, and where it stands in the text.</summary>
	public sealed class QName
	{
		private readonly IReadOnlyList<string> m_parts;

		public QName(IReadOnlyList<string> parts, int offset, int length)
		{
			m_parts = parts;
			Offset = offset;
			Length = length;
		}

		public int Count => m_parts.Count;
		public string Last => m_parts[m_parts.Count - 1];
		public int Offset { get; }
		public int Length { get; }

		/// <summary>
		/// Compares the written parts with the last parts of the full name. Unless every part must
		/// be written (allParts), a name written with fewer parts, such as "v" for "dbo.v", matches.
		/// </summary>
		public bool Equals(string[] names, IEqualityComparer<string> comparer, bool allParts)
		{
			if (Count > names.Length || (allParts && Count != names.Length))
			{
				return false;
			}
			return m_parts.SequenceEqual(names.Skip(names.Length - Count), comparer);
		}

		public override string ToString() => string.Join(".", m_parts);
	}

	public sealed class ParserService
	{
		private readonly ProviderPlatforms m_platform;

		public ParserService(ProviderPlatforms platform)
		{
			m_platform = platform;
		}

		internal TSqlParser CreateParser() => m_platform == ProviderPlatforms.Sql2005 ? new TSql90Parser(true) : (TSqlParser)new TSql160Parser(true);

		/// <summary>Every object or column name in the script, in the order they are written.</summary>
		public IEnumerable<QName> GetObjectIdentifiers(string script)
		{
			TSqlFragment fragment = CreateParser().Parse(new StringReader(script), out IList<ParseError> errors);
			var collector = new NameCollector();
			fragment?.Accept(collector);
			return collector.Names.OrderBy(n => n.Offset).ToList();
		}

		private sealed class NameCollector : TSqlFragmentVisitor
		{
			public readonly List<QName> Names = new List<QName>();

			public override void Visit(MultiPartIdentifier node)
			{
				if (node.Count > 0)
				{
					Names.Add(new QName(node.Identifiers.Select(i => i.Value).ToList(), node.StartOffset, node.FragmentLength));
				}
			}
		}
	}
}

namespace Quest.Schema.Common.Parser
{
	using Quest.Schema.Common.Interfaces.Parser;

	public sealed class ScriptUtils
	{
		private readonly ParserService m_parser;

		public ScriptUtils(ParserService parser)
		{
			m_parser = parser;
		}

		/// <summary>The script with its first CREATE keyword (or CREATE OR ALTER) turned into ALTER.</summary>
		public string ReplaceCreateToAlter(string script)
		{
			List<TSqlParserToken> tokens = m_parser.CreateParser().GetTokenStream(new StringReader(script), out IList<ParseError> errors)
				.Where(t => t.TokenType != TSqlTokenType.WhiteSpace && t.TokenType != TSqlTokenType.SingleLineComment && t.TokenType != TSqlTokenType.MultilineComment).ToList();
			int create = tokens.FindIndex(t => t.TokenType == TSqlTokenType.Create);
			if (create < 0)
			{
				return script;
			}
			TSqlParserToken last = create + 2 < tokens.Count && tokens[create + 1].TokenType == TSqlTokenType.Or && tokens[create + 2].TokenType == TSqlTokenType.Alter
				? tokens[create + 2] : tokens[create];
			return script.Substring(0, tokens[create].Offset) + "ALTER" + script.Substring(last.Offset + last.Text.Length);
		}
	}
}

namespace Quest.Schema.Common.Interfaces.Messaging
{
	public sealed class MessageLocalizer
	{
		/// <summary>The message's text with its arguments filled in.</summary>
		public string Localize(Message message) => message.ToString();
	}
}

namespace Quest.Schema.Common.Interfaces
{
	using Quest.Schema.Common.Interfaces.Parser;
	using Quest.Schema.Common.Parser;

	public sealed class SchemaService
	{
		public MessageLocalizer GetMessageLocalizer() => new MessageLocalizer();
	}

	/// <summary>The host's services, made for the platform asked for.</summary>
	public static class GlobalServices
	{
		private static readonly Dictionary<Type, Func<ProviderPlatforms, object>> ms_factories = new Dictionary<Type, Func<ProviderPlatforms, object>>
		{
			{ typeof(ParserService), p => new ParserService(p) },
			{ typeof(ScriptUtils), p => new ScriptUtils(new ParserService(p)) },
			{ typeof(SchemaService), p => new SchemaService() },
		};

		public static T Get<T>(ProviderPlatforms platform) => (T)ms_factories[typeof(T)](platform);
	}
}
