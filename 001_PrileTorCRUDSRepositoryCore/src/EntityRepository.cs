/*
 * Implements the repository operations for one entity type against an Entity Framework Core
 * DbContext. Create, Update and Delete stage the change and call SaveChanges; only when at least
 * one row is written do they pass the entity through a Post* hook, and otherwise they return null.
 * The three list paths (ListRandom, ListAll and List) start from the entity set and apply an
 * overridable filter hook. They then add the Include paths chosen by the relatedObjects string and
 * sort, page or shuffle as each requires, adding AsNoTracking when the flag is set. Subclasses
 * change behavior by overriding the protected key, query, sort and Post* hooks.
 */
using System;
using ICRUD = PrileTor.ICRUDS.Standard;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.Linq;

namespace PrileTor.CRUDS.Repository.Core {
    public class EntityRepository<T> : CRUDLMRepository<T> where T: class {
        /// <summary>
        /// The context owns change tracking and SaveChanges for every operation. entitySet is taken
        /// from it once, in the constructor.
        /// </summary>
        protected DbContext context;
        protected DbSet<T> entitySet;
        /// <summary>
        /// Holds comma-separated navigation paths for Include, optionally prefixed by operation
        /// names and a colon. For example, "List,ListAll:Orders,Customer" includes Orders and
        /// Customer only in List and ListAll, "Orders,Customer" includes them in all three list
        /// methods, and "" includes nothing. The value must not be null, because the list methods
        /// call IndexOf on it.
        /// </summary>
        protected String relatedObjects;
        /// <summary>
        /// When true, list queries run with AsNoTracking, so the context does not track the
        /// returned entities. Changes to them are saved only after they are attached again, as
        /// Update does.
        /// </summary>
        protected bool enableAsNoTracking = false;
        public EntityRepository(DbContext context, String relatedObjects = "") {
            this.context = context;
            this.relatedObjects = relatedObjects;
            this.entitySet = context.Set<T>();
        }

        /// <summary>
        /// The this(...) call runs first and sets context, relatedObjects and entitySet; only
        /// afterwards is the tracking flag stored.
        /// </summary>
        public EntityRepository(DbContext context, String relatedObjects = "", bool enableNoEntityTracking = false) 
            :this(context, relatedObjects) {
                this.enableAsNoTracking = enableNoEntityTracking;
        }

        /// <summary>
        /// Runs on the object before Add in Create. The base version returns the object unchanged,
        /// so keys are left to the object or the database.
        /// </summary>
        protected virtual T GenerateNewKey(T contentObject) {
            return contentObject;
        }

        /// <summary>
        /// Converts the raw id passed to Read into the key that Find expects. DbSet.Find rejects a
        /// key whose type differs from the entity's key property, so a string id for an int key
        /// needs an override here.
        /// </summary>
        protected virtual object GetTypedKey(object key) {
            return key;
        }

        /// <summary>
        /// This filter hook is shared by all list paths and ListTotal. It receives null from
        /// ListAll, so overrides must accept a null search input.
        /// </summary>
        protected virtual IQueryable<T> QueryRecords(IQueryable<T> query, ICRUD.SearchInput queryObject = null) {
            return query;
        }

        /// <summary>
        /// A null result from this sort hook makes ListAll and List fall back to the unsorted
        /// query.
        /// </summary>
        protected virtual IOrderedQueryable<T> SortRecords(IQueryable<T> query, ICRUD.SearchInput queryObject = null) {
            return query as IOrderedQueryable<T>;
        }

        protected virtual IQueryable<T> QueryAllRecords(IQueryable<T> query) {
            return QueryRecords(query, null);
        }

        protected virtual IOrderedQueryable<T> SortAllRecords(IQueryable<T> query) {
            return SortRecords(query, null);
        }

        protected virtual IQueryable<T> QueryListRecords(IQueryable<T> query, ICRUD.SearchInput queryObject) {
            return QueryRecords(query, queryObject);
        }

        protected virtual IOrderedQueryable<T> SortListRecords(IQueryable<T> query, ICRUD.SearchInput queryObject) {
            return SortRecords(query, queryObject);
        }

        /// <summary>
        /// Filters with QueryListRecords and adds the includes tagged "ListRandom", or every path
        /// when the string has no prefix. It then orders by a new Guid per row to shuffle the rows
        /// and keeps the first queryObject.total of them. queryObject must not be null. Unlike
        /// List, this method skips the sort hook and PostList.
        /// </summary>
        public virtual List<T> ListRandom(ICRUD.SearchInput queryObject) {
            IQueryable<T> query = this.entitySet;
            query = QueryListRecords(query, queryObject);
            // IndexOf greater than 0 requires a colon after at least one character; a string that
            // starts with a colon takes the else branch.
            if(this.relatedObjects.IndexOf(":") > 0) {
                String[] operatedObjects = this.relatedObjects.Split(':');
                // Operation names come only from the text before the first colon, and relations
                // only from the text between the first and second colons. Empty entries are
                // dropped.
                String[] targetedOperations = operatedObjects[0].Split(',',StringSplitOptions.RemoveEmptyEntries);
                String[] relations = operatedObjects[1].Split(',',StringSplitOptions.RemoveEmptyEntries);
                foreach(String operation in targetedOperations) {
                    // Operation names match case-insensitively, so "listrandom" also selects this
                    // method.
                    if(operation.Equals("ListRandom", StringComparison.OrdinalIgnoreCase)) {
                        foreach(String relation in relations) {
                            query = query.Include(relation);
                        }
                    }
                }
            } else {
                foreach(String relation in relatedObjects.Split(',', StringSplitOptions.RemoveEmptyEntries)) {
                    query = query.Include(relation);
                }
            }
            if(this.enableAsNoTracking){
                return query.OrderBy(l => Guid.NewGuid()).Take((int)queryObject.total).AsNoTracking().ToList();
            }
            else 
                return query.OrderBy(l => Guid.NewGuid()).Take((int)queryObject.total).ToList();
        }

        #region CRUD Actions
        /// <summary>
        /// GenerateNewKey runs before Add, so any key it sets is part of the inserted row.
        /// SaveChanges returns the number of rows written; when that number is zero, PostCreate is
        /// skipped and null is returned.
        /// </summary>
        public override T Create(T contentObject) {
            contentObject = GenerateNewKey(contentObject);
            T resultObject = this.entitySet.Add(contentObject).Entity;
            if(this.context.SaveChanges() > 0) {
                resultObject = this.PostCreate(resultObject);
                return resultObject;
            }
            else
                return null;
        }

        protected virtual T PostCreate(T contentObject) {
            return contentObject;
        }

        public override T Read(object id) {
            // Find returns null when no entity has the key, and that null still goes through
            // PostRead, so overrides of PostRead must handle it.
            return this.PostRead(entitySet.Find(GetTypedKey(id)));
        }

        protected virtual T PostRead(T contentObject) {
            return contentObject;
        }
        
        public override T Update(T contentObject) {
            // Attach starts tracking the object as Unchanged, and setting Modified afterwards
            // makes SaveChanges write every property. Without the state change nothing would be
            // saved and the method would return null. Attach fails if this context already tracks
            // another instance with the same key.
            this.entitySet.Attach(contentObject);
            this.context.Entry<T>(contentObject).State = EntityState.Modified;
            if(this.context.SaveChanges() > 0) {
                contentObject = this.PostUpdate(contentObject);
                return contentObject;
            } else 
                return null;
        }

        protected virtual T PostUpdate(T contentObject) {
            return contentObject;
        }

        public override T Delete(T contentObject) {
            T resultObject = null;
            // Only a detached object is attached first. An object the context already tracks goes
            // straight to Remove, which marks it Deleted for SaveChanges.
            if(this.context.Entry<T>(contentObject).State == EntityState.Detached) {
                this.entitySet.Attach(contentObject);
            }
            resultObject = this.entitySet.Remove(contentObject).Entity;
            if(this.context.SaveChanges() > 0) {
                resultObject = this.PostDelete(resultObject);
                return resultObject;
            } else 
                return null;
        }

        protected virtual T PostDelete(T contentObject) {
            return contentObject;
        }

        /// <summary>
        /// Uses the same include rules as ListRandom but keyed on "ListAll". Filtering and sorting
        /// go through the hooks with a null search input, and there is no paging.
        /// </summary>
        public virtual List<T> ListAll() {
            IQueryable<T> query = this.entitySet;
            query = QueryAllRecords(query);
            if(this.relatedObjects.IndexOf(":") > 0) {
                String[] operatedObjects = this.relatedObjects.Split(':');
                String[] targetedOperations = operatedObjects[0].Split(',',StringSplitOptions.RemoveEmptyEntries);
                String[] relations = operatedObjects[1].Split(',',StringSplitOptions.RemoveEmptyEntries);
                foreach(String operation in targetedOperations) {
                    if(operation.Equals("ListAll", StringComparison.OrdinalIgnoreCase)) {
                         foreach(String relation in relations) {
                            query = query.Include(relation);
                        }
                    }
                }
            } else {
                foreach(String relation in relatedObjects.Split(',', StringSplitOptions.RemoveEmptyEntries)) {
                    query = query.Include(relation);
                }
            }
            // A null from the sort hook selects the unsorted branch below.
            IOrderedQueryable<T> orderedQuery = this.SortAllRecords(query);
            if(orderedQuery != null)
            {
                if(this.enableAsNoTracking){
                    return this.PostList(orderedQuery.AsNoTracking().ToList());
                }
                else {
                   return this.PostList(orderedQuery.ToList());
                }
            } else {
                if(this.enableAsNoTracking){
                    return this.PostList(query.AsNoTracking().ToList());
                }
                else {
                   return this.PostList(query.ToList());
                }
            }
        }

        /// <summary>
        /// Filters with QueryListRecords and adds the includes tagged "List", or every path when
        /// there is no prefix. It sorts with SortListRecords when that hook returns a query, pages
        /// the result and passes it through PostList. queryObject must not be null, because size
        /// and page are read from it.
        /// </summary>
        public override List<T> List(ICRUD.SearchInput queryObject) {
            IQueryable<T> query = this.entitySet;
            query = QueryListRecords(query, queryObject);
            if(this.relatedObjects.IndexOf(":") > 0) {
                String[] operatedObjects = this.relatedObjects.Split(':');
                String[] targetedOperations = operatedObjects[0].Split(',',StringSplitOptions.RemoveEmptyEntries);
                String[] relations = operatedObjects[1].Split(',',StringSplitOptions.RemoveEmptyEntries);
                foreach(String operation in targetedOperations) {
                    if(operation.Equals("List", StringComparison.OrdinalIgnoreCase)) {
                        foreach(String relation in relations) {
                            query = query.Include(relation);
                        }
                    }
                }
            } else {
                foreach(String relation in relatedObjects.Split(',', StringSplitOptions.RemoveEmptyEntries)) {
                    query = query.Include(relation);
                }
            }
            IOrderedQueryable<T> orderedQuery = SortListRecords(query, queryObject);
            // For example, size 10 and page 3 skip 10 * (3 - 1) = 20 rows and take rows 21 to 30,
            // while page 1 skips nothing. A null, zero or negative size or page returns the whole
            // filtered result.
            int objSize = (queryObject.size == null) ? 0 : (int)queryObject.size;
            int objPage = (queryObject.page == null) ? 0 : (int)queryObject.page;
            if(orderedQuery != null) {
                if(objSize > 0 && objPage > 0) {
                    if(this.enableAsNoTracking){
                        return this.PostList(orderedQuery.Skip(objSize * (objPage-1)).Take(objSize).AsNoTracking().ToList());
                    }
                    else {
                        return this.PostList(orderedQuery.Skip(objSize * (objPage-1)).Take(objSize).ToList());
                    }
                }
                else {
                    if(this.enableAsNoTracking){
                        return this.PostList(orderedQuery.AsNoTracking().ToList());
                    }
                    else {
                        return this.PostList(orderedQuery.ToList());
                    }
                }
            } 
            else {
                if(objSize > 0 && objPage > 0) {
                    if(this.enableAsNoTracking){
                        return this.PostList(query.Skip(objSize * (objPage-1)).Take(objSize).AsNoTracking().ToList());
                    }
                    else {
                        return this.PostList(query.Skip(objSize * (objPage-1)).Take(objSize).ToList());
                    }
                }
                else {
                    if(this.enableAsNoTracking){
                        return this.PostList(query.AsNoTracking().ToList());
                    }
                    else {
                        return this.PostList(query.ToList());
                    }
                }
            }
        }
        /// <summary>
        /// Counts the rows that match the same filter hook as List, without includes, sorting or
        /// paging, which gives the total for page counts. For example, 45 matches with size 10
        /// means pages 1 to 5.
        /// </summary>
        public virtual int ListTotal(ICRUD.SearchInput queryObject) {
            IQueryable<T> query = this.entitySet;
            query = QueryListRecords(query, queryObject);
            return query.Count();
        }

        /// <summary>
        /// This is the final hook for ListAll and List results; ListRandom does not call it.
        /// </summary>
        protected virtual List<T> PostList(List<T> contentsList) {
            return contentsList;
        }
        #endregion
        #region CRUDM Actions
        /// <summary>
        /// These overrides only forward to the base reflection dispatch, so the target's return
        /// type must fit the entry point. For example, MethodSearchObject(input, "ListTotal")
        /// returns the count boxed as object, while MethodSearch with that target fails when
        /// casting int to T.
        /// </summary>
        public override object Method(string target) {
            return base.Method(target);
        }
        public override object MethodObject(object contentObject, string target) {
            return base.MethodObject(contentObject, target);
        }
        public override T MethodContent(T contentObject, string target) {
            return base.MethodContent(contentObject, target);
        }
        public override List<T> MethodContentList(List<T> contentObject, string target) {
            return base.MethodContentList(contentObject, target);
        }
        public override T MethodSearch(ICRUD.SearchInput inputObject, string target) {
            return base.MethodSearch(inputObject, target);
        }
        public override List<T> MethodSearchList(ICRUD.SearchInput inputObject, string target) {
            return base.MethodSearchList(inputObject, target);
        }
        public override object MethodSearchObject(ICRUD.SearchInput inputObject, string target) {
            return base.MethodSearchObject(inputObject, target);
        }
        #endregion
    }
}
