// Stand-in for the SAPI speech engine and its microphone (SpeechLib). It holds only the members
// MathSpeakWrite calls. The microphone is the program's standard input: each line typed there is
// one spoken phrase. While a context is enabled and its grammar's dictation is on, the phrase is
// raised as Recognition on the thread that made the context, as SAPI raises its events.
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Threading;

[assembly: InternalsVisibleTo("MathSpeakWrite.Tests")]

namespace SpeechLib
{
	public enum SpeechRecoContextState { SRCS_Disabled = 0, SRCS_Enabled = 1 }
	public enum SpeechRecognitionType { SRTStandard = 0 }
	public enum SpeechRuleState { SGDSInactive = 0, SGDSActive = 1 }

	public delegate void _ISpeechRecoContextEvents_RecognitionEventHandler(int StreamNumber,
		object StreamPosition, SpeechRecognitionType RecognitionType, ISpeechRecoResult Result);

	public interface ISpeechPhraseInfo
	{
		string GetText(int StartElement, int Elements, bool UseReplacements);
	}

	public interface ISpeechRecoResult
	{
		ISpeechPhraseInfo PhraseInfo { get; }
	}

	public interface ISpeechRecoGrammar
	{
		void DictationSetState(SpeechRuleState State);
	}

	class Phrase : ISpeechRecoResult, ISpeechPhraseInfo
	{
		private string[] words;
		public Phrase(string text)
		{
			words = text.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
		}
		public ISpeechPhraseInfo PhraseInfo
		{
			get { return this; }
		}
		public string GetText(int StartElement, int Elements, bool UseReplacements)
		{
			if (Elements < 0)
				Elements = words.Length - StartElement;
			return string.Join(" ", words, StartElement, Elements);
		}
	}

	class Grammar : ISpeechRecoGrammar
	{
		public bool dictation;
		public void DictationSetState(SpeechRuleState State)
		{
			dictation = State == SpeechRuleState.SGDSActive;
		}
	}

	public class SpSharedRecoContext
	{
		private static ArrayList contexts = new ArrayList();
		private static Thread microphone;
		private SynchronizationContext owner = SynchronizationContext.Current;
		private ArrayList grammars = new ArrayList();
		private int phrases;
		public SpeechRecoContextState State = SpeechRecoContextState.SRCS_Enabled;
		public event _ISpeechRecoContextEvents_RecognitionEventHandler Recognition;

		public SpSharedRecoContext()
		{
			lock (contexts)
			{
				contexts.Add(this);
				if (microphone == null)
				{
					microphone = new Thread(listen);
					microphone.IsBackground = true;
					microphone.Start();
				}
			}
		}

		public ISpeechRecoGrammar CreateGrammar(object GrammarId)
		{
			Grammar g = new Grammar();
			grammars.Add(g);
			return g;
		}

		private static void listen()
		{
			string line;
			while ((line = Console.In.ReadLine()) != null)
				hear(line);
		}

		/// <summary>
		/// Hands one phrase to every context, on the thread that made it.
		/// </summary>
		internal static void hear(string text)
		{
			lock (contexts)
				foreach (SpSharedRecoContext c in contexts)
				{
					if (c.owner != null)
						c.owner.Post(c.raise, text);
					else
						c.raise(text);
				}
		}

		private void raise(object text)
		{
			bool dictating = false;
			foreach (Grammar g in grammars)
				dictating |= g.dictation;
			if (State == SpeechRecoContextState.SRCS_Enabled && dictating && Recognition != null)
				Recognition(1, ++phrases, SpeechRecognitionType.SRTStandard, new Phrase((string)text));
		}
	}
}
