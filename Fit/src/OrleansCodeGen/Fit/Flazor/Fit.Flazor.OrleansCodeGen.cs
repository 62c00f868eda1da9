/*
 * Carries IStateManagerGrain calls as messages between a caller and the grain. Each interface
 * method has a request class that holds its arguments and, once its target is set, calls the real
 * method. Proxy_IStateManagerGrain builds those requests by copying the caller's arguments into
 * them and passing them to InvokeAsync. Codec classes write and read the ChangeState and GetState
 * requests, copier classes duplicate them, and Metadata_FitFlazor registers codecs, copiers, the
 * proxy, the interface, the implementation and the alias strings with the runtime. Each alias
 * string in a request class's attribute is added again in Metadata_FitFlazor for the same type;
 * compiler warnings 219, 162 and 612 are muted for the whole file and restored at its end.
 */
#pragma warning disable 219, 162, 612

#nullable disable
using global::Orleans.Serialization.GeneratedCodeHelpers;

#region Local Types


#region Grain Interface Invokable_IStateManagerGrain_GrainReference_F7A64786 `1
namespace OrleansCodeGen.Fit.Flazor
{
    /// <summary>
    /// Invokable class for <see global="global::Fit.Flazor.IStateManagerGrain" />.<see global="global::Fit.Flazor.IStateManagerGrain.ChangeState" />.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode(@"OrleansCodeGen", "9.0.0.0")]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::Orleans.CompoundTypeAliasAttribute(new object[]{@"inv", typeof(global::Orleans.Runtime.GrainReference), typeof(global::Fit.Flazor.IStateManagerGrain), @"F7A64786"})]
    public sealed class Invokable_IStateManagerGrain_GrainReference_F7A64786_1<TState> : global::Orleans.Runtime.TaskRequest where TState : class
    {
        /// <summary>The 0th argument to this request.</summary>
        public global::System.Func<TState, TState> arg0;

        /// <summary>
        /// Gets the number of arguments to this request.
        /// </summary>
        /// <returns>1.</returns>
        public override int GetArgumentCount() => 1;

        /// <summary>
        /// Gets the method name for this request.
        /// </summary>
        /// <returns>The method name: <c>ChangeState</c>.</returns>
        public override string GetMethodName()
        {
            // The constant keeps the "<TState>" suffix, so every closed form of this request, such
            // as the one for TestState, reports the same method name.
            return "ChangeState<TState>";
        }

        /// <summary>
        /// Gets the interface name for this request.
        /// </summary>
        /// <returns>The interface name: <c>Fit.Flazor.IStateManagerGrain</c>.</returns>
        public override string GetInterfaceName()
        {
            // The three other request classes in this file return this same full interface name,
            // so all four name one interface.
            return "Fit.Flazor.IStateManagerGrain";
        }

        /// <summary>
        /// Gets the ActivityName for this request.
        /// </summary>
        /// <returns>The ActivityName: <c>IStateManagerGrain/ChangeState</c>.</returns>
        public override string GetActivityName()
        {
            // Made of the interface's short name, a slash and the method name, again with the
            // "<TState>" suffix shared by every TState.
            return "IStateManagerGrain/ChangeState<TState>";
        }

        /// <summary>
        /// Gets the <see cref="System.Type" /> of the interface which this request targets.
        /// </summary>
        /// <returns>The <see cref="System.Type" /> of the interface which this request targets.</returns>
        public override global::System.Type GetInterfaceType()
        {
            // The Type counterpart of GetInterfaceName; it is the same interface whatever TState
            // is.
            return typeof(global::Fit.Flazor.IStateManagerGrain);
        }

        /// <summary>
        /// Gets the <see cref="global::System.Reflection.MethodInfo" /> of the method which this request targets.
        /// </summary>
        /// <returns>The <see cref="global::System.Reflection.MethodInfo" /> of the method which this request targets.</returns>
        public override global::System.Reflection.MethodInfo GetMethod()
        {
            // Returns the lookup cached in the static field below instead of searching on each
            // call.
            return MethodBackingField;
        }
        // A static field in a generic class exists once per closed type, so this lookup runs once
        // for each TState used, for example once for TestState. It matches ChangeState by its
        // name, by a generic-argument array holding TState and by a parameter array holding
        // Func<TState, TState>.
        private static readonly global::System.Reflection.MethodInfo MethodBackingField = OrleansGeneratedCodeHelper.GetMethodInfoOrDefault(typeof(global::Fit.Flazor.IStateManagerGrain), "ChangeState", new global::System.Type[]{typeof(TState)}, new global::System.Type[]{typeof(global::System.Func<TState, TState>)});

        /// <summary>
        /// Sets the target of this request.
        /// </summary>
        /// <param name="holder">The target holder.</param>
        public override void SetTarget(global::Orleans.Serialization.Invocation.ITargetHolder holder)
        {
            // InvokeInner calls through _target, so SetTarget has to run first; the holder is
            // asked for its target as IStateManagerGrain and the result is cast to that interface.
            this._target = (global::Fit.Flazor.IStateManagerGrain)holder.GetTarget<global::Fit.Flazor.IStateManagerGrain>();
        }

        /// <summary>
        /// Gets the target of this request.
        /// </summary>
        public override object GetTarget()
        {
            // Null before SetTarget and again after Dispose, since both leave _target at its
            // default.
            return _target;
        }

        /// <inheritdoc />
        public override void Dispose()
        {
            // Clearing both fields drops this request's references to the delegate and the grain;
            // a later InvokeInner would find _target null.
            this.arg0 = default;
            _target = default;
        }

        /// <inheritdoc />
        public override object GetArgument(int index)
        {
            // GetArgumentCount reports 1, so position 0 is the only one with a stored argument.
            switch (index)
            {
                case 0:
                    return this.arg0;
                default:
                    // Any other index, such as 1 or -1, goes to the helper together with 0, and
                    // whatever the helper returns is returned from here.
                    return OrleansGeneratedCodeHelper.InvokableThrowArgumentOutOfRange(index, 0);
            }
        }

        /// <inheritdoc />
        public override void SetArgument(int index, object value)
        {
            switch (index)
            {
                case 0:
                    // The value has to be a Func<TState, TState> or null; an object of any other
                    // type makes this cast throw InvalidCastException.
                    this.arg0 = (global::System.Func<TState, TState>)value;
                    break;
                default:
                    // This method returns nothing, so the helper's result is ignored and break
                    // ends the switch.
                    OrleansGeneratedCodeHelper.InvokableThrowArgumentOutOfRange(index, 0);
                    break;
            }
        }

        /// <inheritdoc />
        protected override global::System.Threading.Tasks.Task InvokeInner()
        {
            // Passes the stored delegate to the target's ChangeState; with StateManagerGrain as
            // target, the delegate receives the stored entry for TState, or null when there is
            // none, and its result either replaces the entry or removes it.
            return this._target.ChangeState(this.arg0);
        }
        // Assigned only by SetTarget and reset by Dispose.
        private global::Fit.Flazor.IStateManagerGrain _target = default;
    }
}
#endregion

#region Grain Interface Invokable_IStateManagerGrain_GrainReference_73AE9D05 `1
namespace OrleansCodeGen.Fit.Flazor
{
    /// <summary>
    /// Invokable class for <see global="global::Fit.Flazor.IStateManagerGrain" />.<see global="global::Fit.Flazor.IStateManagerGrain.GetState" />.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode(@"OrleansCodeGen", "9.0.0.0")]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::Orleans.CompoundTypeAliasAttribute(new object[]{@"inv", typeof(global::Orleans.Runtime.GrainReference), typeof(global::Fit.Flazor.IStateManagerGrain), @"73AE9D05"})]
    public sealed class Invokable_IStateManagerGrain_GrainReference_73AE9D05_1<TState> : global::Orleans.Runtime.TaskRequest<TState> where TState : class
    {
        /// <summary>
        /// Gets the method name for this request.
        /// </summary>
        /// <returns>The method name: <c>GetState</c>.</returns>
        public override string GetMethodName()
        {
            // As in the ChangeState request, the name keeps the "<TState>" suffix and is the same
            // for every TState.
            return "GetState<TState>";
        }

        /// <summary>
        /// Gets the interface name for this request.
        /// </summary>
        /// <returns>The interface name: <c>Fit.Flazor.IStateManagerGrain</c>.</returns>
        public override string GetInterfaceName()
        {
            // The same interface name that the ChangeState, Register and Unregister requests
            // report.
            return "Fit.Flazor.IStateManagerGrain";
        }

        /// <summary>
        /// Gets the ActivityName for this request.
        /// </summary>
        /// <returns>The ActivityName: <c>IStateManagerGrain/GetState</c>.</returns>
        public override string GetActivityName()
        {
            // The activity name, identical for every closed TState because of the fixed suffix.
            return "IStateManagerGrain/GetState<TState>";
        }

        /// <summary>
        /// Gets the <see cref="System.Type" /> of the interface which this request targets.
        /// </summary>
        /// <returns>The <see cref="System.Type" /> of the interface which this request targets.</returns>
        public override global::System.Type GetInterfaceType()
        {
            // Always the interface type, whichever TState this request is closed over.
            return typeof(global::Fit.Flazor.IStateManagerGrain);
        }

        /// <summary>
        /// Gets the <see cref="global::System.Reflection.MethodInfo" /> of the method which this request targets.
        /// </summary>
        /// <returns>The <see cref="global::System.Reflection.MethodInfo" /> of the method which this request targets.</returns>
        public override global::System.Reflection.MethodInfo GetMethod()
        {
            // Returns the per-TState lookup cached in the static field below.
            return MethodBackingField;
        }
        // The parameter-type array is default because GetState takes no parameters, so only the
        // name and the single generic argument TState select the method.
        private static readonly global::System.Reflection.MethodInfo MethodBackingField = OrleansGeneratedCodeHelper.GetMethodInfoOrDefault(typeof(global::Fit.Flazor.IStateManagerGrain), "GetState", new global::System.Type[]{typeof(TState)}, default);

        /// <summary>
        /// Sets the target of this request.
        /// </summary>
        /// <param name="holder">The target holder.</param>
        public override void SetTarget(global::Orleans.Serialization.Invocation.ITargetHolder holder)
        {
            // Has to be called before InvokeInner, which reads _target.
            this._target = (global::Fit.Flazor.IStateManagerGrain)holder.GetTarget<global::Fit.Flazor.IStateManagerGrain>();
        }

        /// <summary>
        /// Gets the target of this request.
        /// </summary>
        public override object GetTarget()
        {
            // Null before SetTarget and after Dispose.
            return _target;
        }

        /// <inheritdoc />
        public override void Dispose()
        {
            // GetState takes no arguments, so the target is the only reference to clear; for the
            // same reason this class has no GetArgument or SetArgument overrides.
            _target = default;
        }

        /// <inheritdoc />
        protected override global::System.Threading.Tasks.Task<TState> InvokeInner()
        {
            // The returned Task<TState> becomes the request's result; with StateManagerGrain as
            // target the call throws KeyNotFoundException when no state of type TState has been
            // stored, because that method indexes the dictionary directly.
            return this._target.GetState<TState>();
        }
        // Target grain, assigned by SetTarget and cleared by Dispose.
        private global::Fit.Flazor.IStateManagerGrain _target = default;
    }
}
#endregion

#region Grain Interface Invokable_IStateManagerGrain_GrainReference_FB9817DD
namespace OrleansCodeGen.Fit.Flazor
{
    /// <summary>
    /// Invokable class for <see global="global::Fit.Flazor.IStateManagerGrain" />.<see global="global::Fit.Flazor.IStateManagerGrain.Register" />.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode(@"OrleansCodeGen", "9.0.0.0")]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::Orleans.CompoundTypeAliasAttribute(new object[]{@"inv", typeof(global::Orleans.Runtime.GrainReference), typeof(global::Fit.Flazor.IStateManagerGrain), @"FB9817DD"})]
    public sealed class Invokable_IStateManagerGrain_GrainReference_FB9817DD : global::Orleans.Runtime.TaskRequest
    {
        /// <summary>The 0th argument to this request.</summary>
        public global::Fit.Flazor.IStateListener arg0;

        /// <summary>
        /// Gets the number of arguments to this request.
        /// </summary>
        /// <returns>1.</returns>
        public override int GetArgumentCount() => 1;

        /// <summary>
        /// Gets the method name for this request.
        /// </summary>
        /// <returns>The method name: <c>Register</c>.</returns>
        public override string GetMethodName()
        {
            // No type-parameter suffix here, because Register is not generic.
            return "Register";
        }

        /// <summary>
        /// Gets the interface name for this request.
        /// </summary>
        /// <returns>The interface name: <c>Fit.Flazor.IStateManagerGrain</c>.</returns>
        public override string GetInterfaceName()
        {
            // The interface name shared with the other three request classes.
            return "Fit.Flazor.IStateManagerGrain";
        }

        /// <summary>
        /// Gets the ActivityName for this request.
        /// </summary>
        /// <returns>The ActivityName: <c>IStateManagerGrain/Register</c>.</returns>
        public override string GetActivityName()
        {
            // The activity name, in the form interface name, slash, method name, without a suffix.
            return "IStateManagerGrain/Register";
        }

        /// <summary>
        /// Gets the <see cref="System.Type" /> of the interface which this request targets.
        /// </summary>
        /// <returns>The <see cref="System.Type" /> of the interface which this request targets.</returns>
        public override global::System.Type GetInterfaceType()
        {
            // The interface type, the same one the other request classes return.
            return typeof(global::Fit.Flazor.IStateManagerGrain);
        }

        /// <summary>
        /// Gets the <see cref="global::System.Reflection.MethodInfo" /> of the method which this request targets.
        /// </summary>
        /// <returns>The <see cref="global::System.Reflection.MethodInfo" /> of the method which this request targets.</returns>
        public override global::System.Reflection.MethodInfo GetMethod()
        {
            // Returns the lookup cached once for this non-generic class.
            return MethodBackingField;
        }
        // The generic-argument array is default because Register has no type parameters, and the
        // single parameter type, IStateListener, completes the match; the lookup runs once in all.
        private static readonly global::System.Reflection.MethodInfo MethodBackingField = OrleansGeneratedCodeHelper.GetMethodInfoOrDefault(typeof(global::Fit.Flazor.IStateManagerGrain), "Register", default, new global::System.Type[]{typeof(global::Fit.Flazor.IStateListener)});

        /// <summary>
        /// Sets the target of this request.
        /// </summary>
        /// <param name="holder">The target holder.</param>
        public override void SetTarget(global::Orleans.Serialization.Invocation.ITargetHolder holder)
        {
            // Has to precede InvokeInner, which reads _target.
            this._target = (global::Fit.Flazor.IStateManagerGrain)holder.GetTarget<global::Fit.Flazor.IStateManagerGrain>();
        }

        /// <summary>
        /// Gets the target of this request.
        /// </summary>
        public override object GetTarget()
        {
            // Null until SetTarget runs and again after Dispose.
            return _target;
        }

        /// <inheritdoc />
        public override void Dispose()
        {
            // Drops the listener and the target once the request is disposed.
            this.arg0 = default;
            _target = default;
        }

        /// <inheritdoc />
        public override object GetArgument(int index)
        {
            // Index 0 returns the listener; every other index goes to the out-of-range helper.
            switch (index)
            {
                case 0:
                    return this.arg0;
                default:
                    return OrleansGeneratedCodeHelper.InvokableThrowArgumentOutOfRange(index, 0);
            }
        }

        /// <inheritdoc />
        public override void SetArgument(int index, object value)
        {
            switch (index)
            {
                case 0:
                    // A non-null value that is not an IStateListener makes this cast throw
                    // InvalidCastException.
                    this.arg0 = (global::Fit.Flazor.IStateListener)value;
                    break;
                default:
                    OrleansGeneratedCodeHelper.InvokableThrowArgumentOutOfRange(index, 0);
                    break;
            }
        }

        /// <inheritdoc />
        protected override global::System.Threading.Tasks.Task InvokeInner()
        {
            // Hands the listener to the target's Register; on StateManagerGrain the listener is
            // appended to its list, duplicates included, and the publish timer starts only if none
            // is running.
            return this._target.Register(this.arg0);
        }
        // Target grain, set by SetTarget and cleared by Dispose.
        private global::Fit.Flazor.IStateManagerGrain _target = default;
    }
}
#endregion

#region Grain Interface Invokable_IStateManagerGrain_GrainReference_FF42BA4C
namespace OrleansCodeGen.Fit.Flazor
{
    /// <summary>
    /// Invokable class for <see global="global::Fit.Flazor.IStateManagerGrain" />.<see global="global::Fit.Flazor.IStateManagerGrain.Unregister" />.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode(@"OrleansCodeGen", "9.0.0.0")]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::Orleans.CompoundTypeAliasAttribute(new object[]{@"inv", typeof(global::Orleans.Runtime.GrainReference), typeof(global::Fit.Flazor.IStateManagerGrain), @"FF42BA4C"})]
    public sealed class Invokable_IStateManagerGrain_GrainReference_FF42BA4C : global::Orleans.Runtime.TaskRequest
    {
        /// <summary>The 0th argument to this request.</summary>
        public global::Fit.Flazor.IStateListener arg0;

        /// <summary>
        /// Gets the number of arguments to this request.
        /// </summary>
        /// <returns>1.</returns>
        public override int GetArgumentCount() => 1;

        /// <summary>
        /// Gets the method name for this request.
        /// </summary>
        /// <returns>The method name: <c>Unregister</c>.</returns>
        public override string GetMethodName()
        {
            // Plain method name, since Unregister is not generic.
            return "Unregister";
        }

        /// <summary>
        /// Gets the interface name for this request.
        /// </summary>
        /// <returns>The interface name: <c>Fit.Flazor.IStateManagerGrain</c>.</returns>
        public override string GetInterfaceName()
        {
            // The interface name, the same as in the other request classes.
            return "Fit.Flazor.IStateManagerGrain";
        }

        /// <summary>
        /// Gets the ActivityName for this request.
        /// </summary>
        /// <returns>The ActivityName: <c>IStateManagerGrain/Unregister</c>.</returns>
        public override string GetActivityName()
        {
            // The activity name, in the form interface name, slash, method name.
            return "IStateManagerGrain/Unregister";
        }

        /// <summary>
        /// Gets the <see cref="System.Type" /> of the interface which this request targets.
        /// </summary>
        /// <returns>The <see cref="System.Type" /> of the interface which this request targets.</returns>
        public override global::System.Type GetInterfaceType()
        {
            return typeof(global::Fit.Flazor.IStateManagerGrain);
        }

        /// <summary>
        /// Gets the <see cref="global::System.Reflection.MethodInfo" /> of the method which this request targets.
        /// </summary>
        /// <returns>The <see cref="global::System.Reflection.MethodInfo" /> of the method which this request targets.</returns>
        public override global::System.Reflection.MethodInfo GetMethod()
        {
            // Returns the lookup cached in the static field below.
            return MethodBackingField;
        }
        // Has the same argument shape as the Register lookup, no generic arguments and one
        // IStateListener parameter, so the name "Unregister" alone tells the two apart.
        private static readonly global::System.Reflection.MethodInfo MethodBackingField = OrleansGeneratedCodeHelper.GetMethodInfoOrDefault(typeof(global::Fit.Flazor.IStateManagerGrain), "Unregister", default, new global::System.Type[]{typeof(global::Fit.Flazor.IStateListener)});

        /// <summary>
        /// Sets the target of this request.
        /// </summary>
        /// <param name="holder">The target holder.</param>
        public override void SetTarget(global::Orleans.Serialization.Invocation.ITargetHolder holder)
        {
            // Has to run before InvokeInner, which calls through _target.
            this._target = (global::Fit.Flazor.IStateManagerGrain)holder.GetTarget<global::Fit.Flazor.IStateManagerGrain>();
        }

        /// <summary>
        /// Gets the target of this request.
        /// </summary>
        public override object GetTarget()
        {
            // Null before SetTarget and after Dispose.
            return _target;
        }

        /// <inheritdoc />
        public override void Dispose()
        {
            this.arg0 = default;
            // Releases the listener and the target after use.
            _target = default;
        }

        /// <inheritdoc />
        public override object GetArgument(int index)
        {
            // Only position 0 holds an argument, the listener.
            switch (index)
            {
                case 0:
                    return this.arg0;
                default:
                    return OrleansGeneratedCodeHelper.InvokableThrowArgumentOutOfRange(index, 0);
            }
        }

        /// <inheritdoc />
        public override void SetArgument(int index, object value)
        {
            switch (index)
            {
                case 0:
                    // Any non-null value that is not an IStateListener throws InvalidCastException
                    // here.
                    this.arg0 = (global::Fit.Flazor.IStateListener)value;
                    break;
                default:
                    OrleansGeneratedCodeHelper.InvokableThrowArgumentOutOfRange(index, 0);
                    break;
            }
        }

        /// <inheritdoc />
        protected override global::System.Threading.Tasks.Task InvokeInner()
        {
            // On StateManagerGrain, removing the last listener disposes the timer and requests
            // deactivation; removing a listener that is not in the list leaves the count as it
            // was, so if that count is 0 the same shutdown runs again.
            return this._target.Unregister(this.arg0);
        }
        // Target grain, set by SetTarget and cleared by Dispose.
        private global::Fit.Flazor.IStateManagerGrain _target = default;
    }
}
#endregion

#region GrainReference
namespace OrleansCodeGen.Fit.Flazor
{
    /// <summary>
    /// Reference type for <see cref="global::Fit.Flazor.IStateManagerGrain"/>.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode(@"OrleansCodeGen", "9.0.0.0")]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    internal sealed class Proxy_IStateManagerGrain : global::Orleans.Runtime.GrainReference, global::Fit.Flazor.IStateManagerGrain
    {
        /// <summary>
        /// Resolved once in the constructor and shared by Register and Unregister, which both copy
        /// an IStateListener.
        /// </summary>
        private readonly global::Orleans.Serialization.Cloning.IDeepCopier<global::Fit.Flazor.IStateListener> _copier0;

        /// <summary>
        /// Initializes a new instance of the <see cref="Proxy_IStateManagerGrain"/> class.
        /// </summary>
        public Proxy_IStateManagerGrain(global::Orleans.Runtime.GrainReferenceShared arg0, global::Orleans.Runtime.IdSpan arg1) : base(arg0, arg1)
        {
            // Obtained from this reference's CodecProvider; the two constructor arguments go
            // straight to the GrainReference base.
            this._copier0 = OrleansGeneratedCodeHelper.GetService<global::Orleans.Serialization.Cloning.IDeepCopier<global::Fit.Flazor.IStateListener>>(this, this.CodecProvider);
        }

        /// <inheritdoc />
        global::System.Threading.Tasks.Task global::Fit.Flazor.IStateManagerGrain.ChangeState<TState>(global::System.Func<TState, TState> arg0)
        {
            // Each call builds a new request, closed over the caller's TState.
            var request = new global::OrleansCodeGen.Fit.Flazor.Invokable_IStateManagerGrain_GrainReference_F7A64786_1<TState>();
            // The pooled copy context is given back when the using block ends, after InvokeAsync
            // has started and its result has been converted to a Task.
            using (var copyContext = this.CopyContextPool.GetContext())
            {
                // The delegate is copied through the context's generic DeepCopy rather than
                // through a copier field, and the request carries that copy, not the caller's
                // delegate.
                request.arg0 = copyContext.DeepCopy(arg0);
    
                var task = this.InvokeAsync(request);
                // AsTask turns InvokeAsync's result into the Task that the interface method
                // declares.
                return task.AsTask();
            }
        }

        /// <inheritdoc />
        global::System.Threading.Tasks.Task<TState> global::Fit.Flazor.IStateManagerGrain.GetState<TState>()
        {
            // GetState has no arguments to copy, so this method takes no copy context.
            var request = new global::OrleansCodeGen.Fit.Flazor.Invokable_IStateManagerGrain_GrainReference_73AE9D05_1<TState>();
    
            // The type argument makes TState the result type, which AsTask exposes as
            // Task<TState>.
            var task = this.InvokeAsync<TState>(request);
            return task.AsTask();
        }

        /// <inheritdoc />
        global::System.Threading.Tasks.Task global::Fit.Flazor.IStateManagerGrain.Register(global::Fit.Flazor.IStateListener arg0)
        {
            // Every Register call builds its own request object.
            var request = new global::OrleansCodeGen.Fit.Flazor.Invokable_IStateManagerGrain_GrainReference_FB9817DD();
            using (var copyContext = this.CopyContextPool.GetContext())
            {
                // The request holds the copier's copy of the listener, made within this call's
                // copy context.
                request.arg0 = this._copier0.DeepCopy(arg0, copyContext);
    
                var task = this.InvokeAsync(request);
                // Converted to the Task that Register declares.
                return task.AsTask();
            }
        }

        /// <inheritdoc />
        global::System.Threading.Tasks.Task global::Fit.Flazor.IStateManagerGrain.Unregister(global::Fit.Flazor.IStateListener arg0)
        {
            // Has the same shape as Register and differs only in the request class, and so in the
            // grain method finally called.
            var request = new global::OrleansCodeGen.Fit.Flazor.Invokable_IStateManagerGrain_GrainReference_FF42BA4C();
            using (var copyContext = this.CopyContextPool.GetContext())
            {
                // The listener is copied with the same copier field that Register uses.
                request.arg0 = this._copier0.DeepCopy(arg0, copyContext);
    
                var task = this.InvokeAsync(request);
                return task.AsTask();
            }
        }
    }
}

#endregion

#region Serializer - Invokable_IStateManagerGrain_GrainReference_F7A64786_1`1
namespace OrleansCodeGen.Fit.Flazor
{
    using global::Orleans;
    using global::Orleans.Serialization;
    using global::Orleans.Serialization.Buffers;
    using global::Orleans.Serialization.Cloning;
    using global::Orleans.Serialization.Codecs;
    using global::Orleans.Serialization.GeneratedCodeHelpers;
    using global::Orleans.Serialization.Serializers;
    using global::Orleans.Serialization.WireProtocol;

    /// <summary>
    /// Serializer for <see cref="global::OrleansCodeGen.Fit.Flazor.Invokable_IStateManagerGrain_GrainReference_F7A64786_1{TState}"/>.
    /// </summary>
    #pragma warning disable 282    // There is no defined ordering between fields in multiple declarations of partial class or struct
    [global::System.CodeDom.Compiler.GeneratedCode(@"OrleansCodeGen", "9.0.0.0")]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public sealed class Codec_Invokable_IStateManagerGrain_GrainReference_F7A64786_1<TState> : global::Orleans.Serialization.Codecs.IFieldCodec<global::OrleansCodeGen.Fit.Flazor.Invokable_IStateManagerGrain_GrainReference_F7A64786_1<TState>> where TState : class
    #pragma warning restore 282
    {
        /// <summary>
        /// The request's type, written with the start marker in WriteField next to the expected
        /// type.
        /// </summary>
        private readonly global::System.Type _codecFieldType = typeof(global::OrleansCodeGen.Fit.Flazor.Invokable_IStateManagerGrain_GrainReference_F7A64786_1<TState>);
        /// <summary>
        /// The declared type of the single field, passed to the field codec whenever arg0 is
        /// written.
        /// </summary>
        private readonly global::System.Type _type0 = typeof(global::System.Func<TState, TState>);
        /// <summary>
        /// Field codec for the delegate argument, one per closed TState.
        /// </summary>
        private readonly global::Orleans.Serialization.Codecs.IFieldCodec<global::System.Func<TState, TState>> _codec0;

        /// <summary>
        /// Initializes a new instance of the <see cref="Codec_Invokable_IStateManagerGrain_GrainReference_F7A64786_1{TState}"/> class.
        /// </summary>
        public Codec_Invokable_IStateManagerGrain_GrainReference_F7A64786_1(global::Orleans.Serialization.Serializers.ICodecProvider codecProvider)
        {
            // For each closed TState, a codec for Func<TState, TState> is looked up here from the
            // provider.
            _codec0 = OrleansGeneratedCodeHelper.GetService<global::Orleans.Serialization.Codecs.IFieldCodec<global::System.Func<TState, TState>>>(this, codecProvider);
        }

        /// <inheritdoc/>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void Serialize<TBufferWriter>(ref global::Orleans.Serialization.Buffers.Writer<TBufferWriter> writer, global::OrleansCodeGen.Fit.Flazor.Invokable_IStateManagerGrain_GrainReference_F7A64786_1<TState> instance) where TBufferWriter : global::System.Buffers.IBufferWriter<byte>
        {
            // arg0 is written with field-id delta 0, the id that Deserialize checks for.
            this._codec0.WriteField(ref writer, 0, this._type0, instance.arg0);
        }

        /// <summary>
        /// Deserializes a new instance of the <see cref="global::OrleansCodeGen.Fit.Flazor.Invokable_IStateManagerGrain_GrainReference_F7A64786_1{TState}"/> class.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void Deserialize<TReaderInput>(ref global::Orleans.Serialization.Buffers.Reader<TReaderInput> reader, global::OrleansCodeGen.Fit.Flazor.Invokable_IStateManagerGrain_GrainReference_F7A64786_1<TState> instance)
        {
            // Field ids arrive as deltas from the previous id, so the running id starts at 0 and
            // each header's delta is added to it.
            uint fieldId = 0;
            var header = new global::Orleans.Serialization.WireProtocol.Field();

            // The first header is read before the check, so a body without fields is recognized at
            // once.
            global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
            // An end marker as the first header means no fields were written; arg0 then keeps its
            // default, null.
            if (!header.IsEndBaseOrEndObject)
            {
            
                // Example: Serialize wrote arg0 with delta 0, so fieldId becomes 0 + 0 = 0 and the
                // branch below reads it.
                fieldId += header.FieldIdDelta;
                if (fieldId == 0)
                {
                    // The field codec reads the delegate, starting from the header just read.
                    instance.arg0 = this._codec0.ReadValue(ref reader, header);
                    // Reads the header after arg0, normally the end marker, for the helper call
                    // below.
                    global::Orleans.Serialization.Codecs.FieldHeaderCodec.ReadFieldHeader(ref reader, ref header);
                }
            
                // The current header, whether the one after arg0 or a field with another id, is
                // handed to this helper to finish the object.
                OrleansGeneratedCodeHelper.ConsumeEndBaseOrEndObject(ref reader, ref header);
            }
        }

        /// <inheritdoc/>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void WriteField<TBufferWriter>(ref global::Orleans.Serialization.Buffers.Writer<TBufferWriter> writer, uint fieldIdDelta, global::System.Type expectedType, global::OrleansCodeGen.Fit.Flazor.Invokable_IStateManagerGrain_GrainReference_F7A64786_1<TState> value) where TBufferWriter : global::System.Buffers.IBufferWriter<byte>
        {
            // A null request is written as a null reference under the given id delta, with no
            // body.
            if (value is null)
            {
                ReferenceCodec.WriteNullReference(ref writer, fieldIdDelta);
                return;
            }

            // Matches the MarkValueField call on the reader's session in ReadValue; on both sides
            // it comes before the object body.
            ReferenceCodec.MarkValueField(writer.Session);
            // The start marker records the id delta, the expected type and _codecFieldType;
            // WriteEndObject below closes it, giving the delimited form that ReadValue requires.
            writer.WriteStartObject(fieldIdDelta, expectedType, this._codecFieldType);
            this.Serialize(ref writer, value);
            writer.WriteEndObject();
        }

        /// <inheritdoc/>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public global::OrleansCodeGen.Fit.Flazor.Invokable_IStateManagerGrain_GrainReference_F7A64786_1<TState> ReadValue<TReaderInput>(ref global::Orleans.Serialization.Buffers.Reader<TReaderInput> reader, global::Orleans.Serialization.WireProtocol.Field field)
        {
            // A reference field is resolved through ReferenceCodec, and no new request object is
            // built.
            if (field.IsReference)
            {
                return ReferenceCodec.ReadReference<global::OrleansCodeGen.Fit.Flazor.Invokable_IStateManagerGrain_GrainReference_F7A64786_1<TState>, TReaderInput>(ref reader, field);
            }

            // The field has to use the delimited wire type that WriteField produces with its start
            // and end markers.
            field.EnsureWireTypeTagDelimited();
            // A new request is filled by Deserialize; its target stays unset until SetTarget,
            // which InvokeInner depends on.
            var result = new global::OrleansCodeGen.Fit.Flazor.Invokable_IStateManagerGrain_GrainReference_F7A64786_1<TState>();
            ReferenceCodec.MarkValueField(reader.Session);
            this.Deserialize(ref reader, result);
            return result;
        }
    }
}
#endregion

#region Copier - Invokable_IStateManagerGrain_GrainReference_F7A64786_1`1
namespace OrleansCodeGen.Fit.Flazor
{
    using global::Orleans;

    /// <summary>
    /// Copier for <see cref="global::OrleansCodeGen.Fit.Flazor.Invokable_IStateManagerGrain_GrainReference_F7A64786_1{TState}"/>.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode(@"OrleansCodeGen", "9.0.0.0")]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public sealed class Copier_Invokable_IStateManagerGrain_GrainReference_F7A64786_1<TState> : global::Orleans.Serialization.Cloning.IDeepCopier<global::OrleansCodeGen.Fit.Flazor.Invokable_IStateManagerGrain_GrainReference_F7A64786_1<TState>> where TState : class
    {
        /// <summary>
        /// Copier for the delegate argument, one per closed TState.
        /// </summary>
        private readonly global::Orleans.Serialization.Cloning.IDeepCopier<global::System.Func<TState, TState>> _copier0;

        /// <summary>
        /// Initializes a new instance of the <see cref="Copier_Invokable_IStateManagerGrain_GrainReference_F7A64786_1{TState}"/> class.
        /// </summary>
        /// <param name="codecProvider">The codec provider used to resolve copiers for any required element types.</param>
        public Copier_Invokable_IStateManagerGrain_GrainReference_F7A64786_1(global::Orleans.Serialization.Serializers.ICodecProvider codecProvider)
        {
            // Resolved once from the codec provider when this copier is constructed.
            _copier0 = OrleansGeneratedCodeHelper.GetService<global::Orleans.Serialization.Cloning.IDeepCopier<global::System.Func<TState, TState>>>(this, codecProvider);
        }

        /// <summary>
        /// Makes a deep copy of an instance of <see cref="global::OrleansCodeGen.Fit.Flazor.Invokable_IStateManagerGrain_GrainReference_F7A64786_1{TState}"/>.
        /// </summary>
        /// <param name="original">The instance to copy.</param>
        /// <param name="context">The context.</param>
        /// <returns>A deep copy of <paramref name="original"/>.</returns>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public global::OrleansCodeGen.Fit.Flazor.Invokable_IStateManagerGrain_GrainReference_F7A64786_1<TState> DeepCopy(global::OrleansCodeGen.Fit.Flazor.Invokable_IStateManagerGrain_GrainReference_F7A64786_1<TState> original, global::Orleans.Serialization.Cloning.CopyContext context)
        {
            // A null request copies to null.
            if (original is null) return null;
            return new global::OrleansCodeGen.Fit.Flazor.Invokable_IStateManagerGrain_GrainReference_F7A64786_1<TState>
            {
                // The new request gets a deep copy of the delegate; _target is not copied, so the
                // copy starts without a target.
                arg0 = this._copier0.DeepCopy(original.arg0, context),
            };
        }
    }
}
#endregion

#region Serializer - Invokable_IStateManagerGrain_GrainReference_73AE9D05_1`1
namespace OrleansCodeGen.Fit.Flazor
{
    using global::Orleans;
    using global::Orleans.Serialization;
    using global::Orleans.Serialization.Buffers;
    using global::Orleans.Serialization.Cloning;
    using global::Orleans.Serialization.Codecs;
    using global::Orleans.Serialization.GeneratedCodeHelpers;
    using global::Orleans.Serialization.Serializers;
    using global::Orleans.Serialization.WireProtocol;

    /// <summary>
    /// Serializer for <see cref="global::OrleansCodeGen.Fit.Flazor.Invokable_IStateManagerGrain_GrainReference_73AE9D05_1{TState}"/>.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode(@"OrleansCodeGen", "9.0.0.0")]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public sealed class Codec_Invokable_IStateManagerGrain_GrainReference_73AE9D05_1<TState> : global::Orleans.Serialization.Codecs.IFieldCodec<global::OrleansCodeGen.Fit.Flazor.Invokable_IStateManagerGrain_GrainReference_73AE9D05_1<TState>> where TState : class
    {
        /// <summary>
        /// The only field this codec needs, since a GetState request carries no arguments.
        /// </summary>
        private readonly global::System.Type _codecFieldType = typeof(global::OrleansCodeGen.Fit.Flazor.Invokable_IStateManagerGrain_GrainReference_73AE9D05_1<TState>);

        /// <inheritdoc/>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void Serialize<TBufferWriter>(ref global::Orleans.Serialization.Buffers.Writer<TBufferWriter> writer, global::OrleansCodeGen.Fit.Flazor.Invokable_IStateManagerGrain_GrainReference_73AE9D05_1<TState> instance) where TBufferWriter : global::System.Buffers.IBufferWriter<byte>
        {
        }

        /// <inheritdoc/>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void Deserialize<TReaderInput>(ref global::Orleans.Serialization.Buffers.Reader<TReaderInput> reader, global::OrleansCodeGen.Fit.Flazor.Invokable_IStateManagerGrain_GrainReference_73AE9D05_1<TState> instance)
        {
            
                // With no fields, the body is only the end marker, which this helper consumes;
                // because Serialize writes nothing, WriteField's end marker follows its start
                // marker directly.
                OrleansGeneratedCodeHelper.ConsumeEndBaseOrEndObject(ref reader);
        }

        /// <inheritdoc/>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void WriteField<TBufferWriter>(ref global::Orleans.Serialization.Buffers.Writer<TBufferWriter> writer, uint fieldIdDelta, global::System.Type expectedType, global::OrleansCodeGen.Fit.Flazor.Invokable_IStateManagerGrain_GrainReference_73AE9D05_1<TState> value) where TBufferWriter : global::System.Buffers.IBufferWriter<byte>
        {
            // A null request is written as a null reference under the given id delta.
            if (value is null)
            {
                ReferenceCodec.WriteNullReference(ref writer, fieldIdDelta);
                return;
            }

            // Matches the MarkValueField call on the reader's session in ReadValue below.
            ReferenceCodec.MarkValueField(writer.Session);
            // Opens a delimited object that WriteEndObject closes after the empty body.
            writer.WriteStartObject(fieldIdDelta, expectedType, this._codecFieldType);
            this.Serialize(ref writer, value);
            writer.WriteEndObject();
        }

        /// <inheritdoc/>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public global::OrleansCodeGen.Fit.Flazor.Invokable_IStateManagerGrain_GrainReference_73AE9D05_1<TState> ReadValue<TReaderInput>(ref global::Orleans.Serialization.Buffers.Reader<TReaderInput> reader, global::Orleans.Serialization.WireProtocol.Field field)
        {
            // A reference field is resolved through ReferenceCodec instead of building a new
            // request.
            if (field.IsReference)
            {
                return ReferenceCodec.ReadReference<global::OrleansCodeGen.Fit.Flazor.Invokable_IStateManagerGrain_GrainReference_73AE9D05_1<TState>, TReaderInput>(ref reader, field);
            }

            // Requires the delimited form that WriteField writes.
            field.EnsureWireTypeTagDelimited();
            // A new request with no arguments; Deserialize only moves the reader past the end
            // marker.
            var result = new global::OrleansCodeGen.Fit.Flazor.Invokable_IStateManagerGrain_GrainReference_73AE9D05_1<TState>();
            ReferenceCodec.MarkValueField(reader.Session);
            this.Deserialize(ref reader, result);
            return result;
        }
    }
}
#endregion

#region Copier - Invokable_IStateManagerGrain_GrainReference_73AE9D05_1`1
namespace OrleansCodeGen.Fit.Flazor
{
    using global::Orleans;

    /// <summary>
    /// Copier for <see cref="global::OrleansCodeGen.Fit.Flazor.Invokable_IStateManagerGrain_GrainReference_73AE9D05_1{TState}"/>.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode(@"OrleansCodeGen", "9.0.0.0")]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public sealed class Copier_Invokable_IStateManagerGrain_GrainReference_73AE9D05_1<TState> : global::Orleans.Serialization.Cloning.IDeepCopier<global::OrleansCodeGen.Fit.Flazor.Invokable_IStateManagerGrain_GrainReference_73AE9D05_1<TState>> where TState : class
    {
        /// <summary>
        /// Makes a deep copy of an instance of <see cref="global::OrleansCodeGen.Fit.Flazor.Invokable_IStateManagerGrain_GrainReference_73AE9D05_1{TState}"/>.
        /// </summary>
        /// <param name="original">The instance to copy.</param>
        /// <param name="context">The context.</param>
        /// <returns>A deep copy of <paramref name="original"/>.</returns>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public global::OrleansCodeGen.Fit.Flazor.Invokable_IStateManagerGrain_GrainReference_73AE9D05_1<TState> DeepCopy(global::OrleansCodeGen.Fit.Flazor.Invokable_IStateManagerGrain_GrainReference_73AE9D05_1<TState> original, global::Orleans.Serialization.Cloning.CopyContext context)
        {
            // A null request copies to null.
            if (original is null) return null;
            // An empty new request: GetState carries no arguments to copy, and the target is left
            // unset.
            return new global::OrleansCodeGen.Fit.Flazor.Invokable_IStateManagerGrain_GrainReference_73AE9D05_1<TState>
            {
            };
        }
    }
}
#endregion

#region Metadata
namespace OrleansCodeGen.FitFlazor
{
    using global::Orleans;

    /// <summary>
    /// Type metadata records.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode(@"OrleansCodeGen", "9.0.0.0")]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    internal sealed class Metadata_FitFlazor : global::Orleans.Serialization.Configuration.TypeManifestProviderBase
    {
        /// <inheritdoc/>
        protected override void ConfigureInner(global::Orleans.Serialization.Configuration.TypeManifestOptions config)
        {
            // Generic request codecs are registered as open types with <>, so a closed codec can
            // be made for each TState; the Register and Unregister codecs are not generic.
            config.Serializers.Add(typeof(global::OrleansCodeGen.Fit.Flazor.Codec_Invokable_IStateManagerGrain_GrainReference_F7A64786_1<>));
            config.Serializers.Add(typeof(global::OrleansCodeGen.Fit.Flazor.Codec_Invokable_IStateManagerGrain_GrainReference_73AE9D05_1<>));
            config.Serializers.Add(typeof(global::OrleansCodeGen.Fit.Flazor.Codec_Invokable_IStateManagerGrain_GrainReference_FB9817DD));
            config.Serializers.Add(typeof(global::OrleansCodeGen.Fit.Flazor.Codec_Invokable_IStateManagerGrain_GrainReference_FF42BA4C));
            // Copiers are registered in the same pattern, one for each of the four request
            // classes.
            config.Copiers.Add(typeof(global::OrleansCodeGen.Fit.Flazor.Copier_Invokable_IStateManagerGrain_GrainReference_F7A64786_1<>));
            config.Copiers.Add(typeof(global::OrleansCodeGen.Fit.Flazor.Copier_Invokable_IStateManagerGrain_GrainReference_73AE9D05_1<>));
            config.Copiers.Add(typeof(global::OrleansCodeGen.Fit.Flazor.Copier_Invokable_IStateManagerGrain_GrainReference_FB9817DD));
            config.Copiers.Add(typeof(global::OrleansCodeGen.Fit.Flazor.Copier_Invokable_IStateManagerGrain_GrainReference_FF42BA4C));
            // Registers the proxy type that callers receive for IStateManagerGrain.
            config.InterfaceProxies.Add(typeof(global::OrleansCodeGen.Fit.Flazor.Proxy_IStateManagerGrain));
            config.Interfaces.Add(typeof(global::Fit.Flazor.IStateManagerGrain));
            // StateManagerGrain is registered as the implementation, so calls such as the test's
            // reach that class.
            config.InterfaceImplementations.Add(typeof(global::Fit.Flazor.StateManagerGrain));
            // Builds the alias path "inv", GrainReference, IStateManagerGrain, the same leading
            // entries as the CompoundTypeAlias attribute on every request class.
            var inv = config.CompoundTypeAliases.Add("inv").Add(typeof(global::Orleans.Runtime.GrainReference)).Add(typeof(global::Fit.Flazor.IStateManagerGrain));
            // Each final alias string repeats the one in that request class's attribute; the two
            // generic requests are added as open types.
            inv.Add("F7A64786", typeof(global::OrleansCodeGen.Fit.Flazor.Invokable_IStateManagerGrain_GrainReference_F7A64786_1<>));
            inv.Add("73AE9D05", typeof(global::OrleansCodeGen.Fit.Flazor.Invokable_IStateManagerGrain_GrainReference_73AE9D05_1<>));
            inv.Add("FB9817DD", typeof(global::OrleansCodeGen.Fit.Flazor.Invokable_IStateManagerGrain_GrainReference_FB9817DD));
            inv.Add("FF42BA4C", typeof(global::OrleansCodeGen.Fit.Flazor.Invokable_IStateManagerGrain_GrainReference_FF42BA4C));
        }
    }
}
#endregion

#endregion
#pragma warning restore 219, 162, 612
#nullable restore
