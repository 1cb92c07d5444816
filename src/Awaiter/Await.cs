// The maker's own library (no registry has it), written from its callers in src/.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Nsb.Classes;

namespace Awaiter
{
	/*  Await
			A chain of steps run one after another, started by Commit.
			AddDx / AddFn steps finish when they return; AddAw / AddDl steps finish
			when something calls Done() on the chain (a child chain committed into it does).
			A step raises a named error ("Ajax Load Error") with Throw: the chain's handler
			for that name decides (HandleDl) or runs and the chain goes on (HandleDx);
			with no handler the error goes up to the parent chain, at the top it is logged.
			A committed child's Result is its parent's Result, so values flow up the chain.
	*/
	public class Await
	{
		readonly List<Action>                      _steps    = new List<Action>();
		readonly Dictionary<string, Action<Await>> _handlers = new Dictionary<string, Action<Await>>();
		Await  _parent;
		object _result;
		string _error;
		int    _at = -1;
		bool   _started;
		bool   _stopped;

		//-- named values: plain properties of the chain object (aw["src"])
		public extern object this[string name] { get; set; }

		public object Result {
			get { return _parent != null ? _parent.Result : _result; }
			set { if (_parent != null) _parent.Result = value; else _result = value; }
			}

		//-- a parent for fire-and-forget calls: its Done does nothing, its errors are only logged
		public static Await AsyncAw { get { return new Await(); } }

		//-- steps -----------------------------------------------------------
		[AlternateSignature] public extern Await AddAw(Action<Await> fn);
		[AlternateSignature] public extern Await AddAw<T>(Action<Await, T> fn, T a);
		public Await AddAw<T1, T2>(Action<Await, T1, T2> fn, T1 a, T2 b) {
			_steps.Add(() => fn(this, a, b));
			return this;
			}

		public Await AddDl(Action<Await> fn) {
			_steps.Add(() => fn(this));
			return this;
			}

		public Await AddDx(Action<Await> fn) {
			_steps.Add(() => { int at = _at; fn(this); Next(at); });
			return this;
			}

		public Await AddFn(Action fn) {
			_steps.Add(() => { int at = _at; fn(); Next(at); });
			return this;
			}

		//-- named error handlers (chain-wide, registered before or after the steps)
		public Await HandleDl(string errorName, Action<Await> fn) {
			_handlers[errorName] = fn;
			return this;
			}

		public Await HandleDx(string errorName, Action<Await> fn) {
			_handlers[errorName] = (Await aw) => { fn(aw); aw.Done(); };
			return this;
			}

		public static void RethrowAw(Await aw) { aw.Rethrow(); }
		public static void IgnoreAw(Await aw)  { aw.Done(); }
		public static void AbortAw(Await aw)   { aw.Abort(); }

		//-- running ---------------------------------------------------------
		[AlternateSignature] public extern void Commit();
		public void Commit(Await parent) {
			if (_started) return;
			_started = true;
			_parent  = parent;
			Next(-1);
			}

		public void Done() {
			if (_started) Next(_at);
			}

		public void Abort() {
			_stopped = true;
			if (_parent != null) _parent.Abort();
			}

		//- Next: moves on from step `at` (ignores a late or second Done)
			void Next(int at) {
				if (_stopped || at != _at) return;
				_at++;
				if (_at < _steps.Count) { _steps[_at](); return; }
				_stopped = true;
				if (_parent != null) _parent.Done();
				}

		//- Throw: raises a named error on this chain
			internal void Throw(string errorName) {
				if (_stopped) return;
				_error = errorName;
				Action<Await> fn = _handlers[errorName];
				if (fn != null) fn(this);
				else            Rethrow();
				}

			internal void Rethrow() {
				_stopped = true;
				if (_parent != null) _parent.Throw(_error);
				else                 Inform.Error("Await: unhandled error [{0}]", _error);
				}
		}
}
