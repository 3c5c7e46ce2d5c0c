/*
 * Provides a generic repository base whose create, read, update, delete and list operations return
 * null until a subclass overrides them, plus "method" operations that call a public method of the
 * runtime type by its name. Each public Method* entry point wraps the target name in a MethodInput
 * and passes it to the protected dispatcher that matches its argument shape. The dispatcher looks
 * the name up with GetMethod, invokes it through reflection with zero or one argument, and casts
 * the result to the entry point's return type. An unknown name yields null rather than an
 * exception.
 */
using System;
using System.Reflection;
using ICRUD = PrileTor.ICRUDS.Standard;
using System.Collections.Generic;

namespace PrileTor.CRUDS.Repository.Core {
    public abstract class CRUDLMRepository<T> : ICRUD.ICRUDL<T>
        where T : class {
        public CRUDLMRepository() {
        }
        /// <summary>
        /// The default CRUD members all return null, so a caller cannot tell an operation that is
        /// not implemented from one that found or saved nothing.
        /// </summary>
        public virtual T Create (T contentObject) {
            return null;
        }
        public virtual T Read (object id) { 
            return null;
        }
        public virtual T Update (T contentObject) {
            return null;
        }
        public virtual T Delete (T contentObject) {
            return null;
        }

        #region CRUDL Actions
        /// <summary>
        /// The default list is null rather than empty, so callers of an unoverridden repository
        /// must check for null.
        /// </summary>
        public virtual List<T> List (ICRUD.SearchInput queryObject) {
            return null;
        }
        #endregion

        #region CRUDM Actions
        /// <summary>
        /// Dispatch runs on this.GetType(), so the target resolves against the most derived class.
        /// For example, Method("ListAll") on an EntityRepository runs its ListAll() and returns
        /// that list boxed as object.
        /// </summary>
        public virtual object Method (string target) {
            return CRUDMethod(new ICRUD.MethodInput {
                Target = target
            });
        }
        public virtual object MethodObject (Object contentObject, string target) {
            return CRUDMethod(contentObject, new ICRUD.MethodInput {
                Target = target
            });
        }
        public virtual T MethodContent (T contentObject, string target) {
            return CRUDMethodContent(contentObject, new ICRUD.MethodInput {
                Target = target
            });
        }
        public virtual List<T> MethodContentList (List<T> contentObjects, string target) {
            return CRUDMethodList(contentObjects, new ICRUD.MethodInput {
                Target = target
            });
        }
        public virtual T MethodSearch (ICRUD.SearchInput inputObject, string target) {
            return CRUDMethodSearchContent(inputObject, new ICRUD.MethodInput {
                Target = target
            });
        }
        public virtual List<T> MethodSearchList (ICRUD.SearchInput inputObject, string target) {
            return CRUDMethodSearchList(inputObject, new ICRUD.MethodInput {
                Target = target
            });
        }

        /// <summary>
        /// Overload resolution picks the protected MethodSearchObject(SearchInput, MethodInput)
        /// here, because the second argument is a MethodInput, so this method does not call itself.
        /// </summary>
        public virtual object MethodSearchObject(ICRUD.SearchInput inputObject, string target) {
            return MethodSearchObject(inputObject, new ICRUD.MethodInput {
                Target = target
            });
        }
        #endregion
        #region CRUDM 
        /// <summary>
        /// GetMethod(string) searches public methods only and throws AmbiguousMatchException when
        /// the name has several public overloads, so the target must name exactly one public
        /// method. A name that is not found returns null. InvokeMember passes no arguments, so the
        /// target must take none. Exceptions thrown inside the target arrive wrapped in
        /// TargetInvocationException.
        /// </summary>
        protected virtual object CRUDMethod(ICRUD.MethodInput methodInput) {
            MemberInfo memberInfo = this.GetType()
            .GetMethod(methodInput.Target);
            if (memberInfo != null) {
                return this.GetType().InvokeMember(methodInput.Target,
                                            BindingFlags.InvokeMethod,
                                            null,
                                            this,
                                            null);
            } else
                return null;
        }

        /// <summary>
        /// Uses the same lookup as the parameterless dispatcher but passes inputObject as the only
        /// argument, so its runtime type must fit the target's single parameter.
        /// </summary>
        protected virtual object CRUDMethod(Object inputObject,ICRUD.MethodInput methodInput) {
            MemberInfo memberInfo = this.GetType()
            .GetMethod(methodInput.Target);
            if (memberInfo != null) {
                return this.GetType().InvokeMember(methodInput.Target,
                                            BindingFlags.InvokeMethod,
                                            null,
                                            this,
                                            new Object [] {inputObject});
            } else
                return null;
        }

        /// <summary>
        /// The cast to T throws InvalidCastException if the target returns a value that cannot be
        /// assigned to T. A null return passes through as null.
        /// </summary>
        protected virtual T CRUDMethodContent(T contentObject, ICRUD.MethodInput methodInput) {
            MemberInfo memberInfo = this.GetType()
            .GetMethod(methodInput.Target);
            if (memberInfo != null) {
                return (T)this.GetType().InvokeMember(methodInput.Target,
                                            BindingFlags.InvokeMethod,
                                            null,
                                            this,
                                            new Object [] {contentObject});
            } else
                return null;
        }
        /// <summary>
        /// The same pattern for list results: MethodContentList(items, "X") works only if a public
        /// X takes a List&lt;T&gt; and returns a List&lt;T&gt;.
        /// </summary>
        protected virtual List<T> CRUDMethodList(List<T> contentObject, ICRUD.MethodInput methodInput) {
            MemberInfo memberInfo = this.GetType()
            .GetMethod(methodInput.Target);
            if (memberInfo != null) {
                return (List<T>)this.GetType().InvokeMember(methodInput.Target,
                                            BindingFlags.InvokeMethod,
                                            null,
                                            this,
                                            new Object [] {contentObject});
            } else
                return null;
        }
        /// <summary>
        /// Passes the SearchInput on to the target and casts the target's result to a single T.
        /// </summary>
        protected virtual T CRUDMethodSearchContent(ICRUD.SearchInput inputObject, ICRUD.MethodInput methodInput) {
            MemberInfo memberInfo = this.GetType()
            .GetMethod(methodInput.Target);
            if (memberInfo != null) {
                return (T)this.GetType().InvokeMember(methodInput.Target,
                                            BindingFlags.InvokeMethod,
                                            null,
                                            this,
                                            new Object [] {inputObject});
            } else
                return null;
        }
        /// <summary>
        /// For example, MethodSearchList(input, "List") on an EntityRepository invokes List(input),
        /// which is the filtered, sorted and paged query.
        /// </summary>
        protected virtual List<T> CRUDMethodSearchList(ICRUD.SearchInput inputObject, ICRUD.MethodInput methodInput) {
            MemberInfo memberInfo = this.GetType()
            .GetMethod(methodInput.Target);
            if (memberInfo != null) {
                return (List<T>)this.GetType().InvokeMember(methodInput.Target,
                                            BindingFlags.InvokeMethod,
                                            null,
                                            this,
                                            new Object [] {inputObject});
            } else
                return null;
        }

        /// <summary>
        /// Unlike the other dispatchers, this one returns the target's result uncast, so the target
        /// may return any type, boxed when it is a value type.
        /// </summary>
        protected virtual object MethodSearchObject(ICRUD.SearchInput inputObject, ICRUD.MethodInput methodInput)
        {
            MemberInfo memberInfo = this.GetType()
            .GetMethod(methodInput.Target);
            if (memberInfo != null) {
                return this.GetType().InvokeMember(methodInput.Target,
                                            BindingFlags.InvokeMethod,
                                            null,
                                            this,
                                            new Object [] {inputObject});
            } else
                return null;
        }
        #endregion
    }
}
