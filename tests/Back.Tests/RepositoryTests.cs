/*
 * Tests EntityRepository against EF Core's in-memory provider. It covers create, read, update and
 * delete, paging and random picks, relations loaded per operation or always, untracked reads, and
 * calling repository methods by name. Each test seeds its own named store and checks writes
 * through fresh contexts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using PrileTor.CRUDS.Repository.Core;
using PrileTor.ICRUDS.Standard;
using Xunit;

namespace Back.Tests
{
    public class Author
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public List<Book> Books { get; set; } = new List<Book>();
    }

    public class Book
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public int AuthorId { get; set; }
    }

    public class LibraryContext : DbContext
    {
        /// <summary>
        /// Contexts built with the same store name share one in-memory database, so a fresh context
        /// sees what another one saved.
        /// </summary>
        public LibraryContext(string store) : base(new DbContextOptionsBuilder().UseInMemoryDatabase(store).Options) { }
        public DbSet<Author> Authors { get; set; }
        public DbSet<Book> Books { get; set; }
    }

    public class RepositoryTests
    {
        /// <summary>
        /// A new store name per test instance keeps seeded data from leaking between tests.
        /// </summary>
        private readonly string store = Guid.NewGuid().ToString();

        private void Seed(int authors)
        {
            using var context = new LibraryContext(store);
            for (var i = 1; i <= authors; i++)
                context.Authors.Add(new Author { Name = "A" + i, Books = { new Book { Title = "B" + i } } });
            context.SaveChanges();
        }

        [Fact]
        public void CreateReadUpdateDelete()
        {
            var context = new LibraryContext(store);
            var repository = new EntityRepository<Author>(context, "");

            var first = repository.Create(new Author { Name = "first" });
            repository.Create(new Author { Name = "second" });
            Assert.Equal("first", repository.Read(first.Id).Name);

            first.Name = "renamed";
            repository.Update(first);
            // Reading through a new context proves that Update saved to the store, not just to the
            // tracked entity.
            Assert.Equal("renamed", new LibraryContext(store).Authors.Find(first.Id).Name);

            Assert.Same(first, repository.Delete(first));
            Assert.Equal(new[] { "second" }, new LibraryContext(store).Authors.Select(a => a.Name).ToArray());
        }

        [Fact]
        public void ListsPageCountPickAtRandomAndIncludeRelationsPerOperation()
        {
            Seed(5);
            var repository = new EntityRepository<Author>(new LibraryContext(store), "");

            // Pages count from 1: size 2 with page 2 skips A1 and A2 and returns A3 and A4.
            Assert.Equal(new[] { "A3", "A4" }, repository.List(new SearchInput { size = 2, page = 2 }).Select(a => a.Name));
            Assert.Equal(5, repository.List(new SearchInput()).Count);
            Assert.Equal(5, repository.ListAll().Count);
            // total sets how many authors to pick, and the two picks are distinct authors.
            Assert.Equal(2, repository.ListRandom(new SearchInput { total = 2 }).Distinct().Count());
            Assert.Equal(5, repository.ListTotal(new SearchInput()));

            // List:Books loads Books only for List, while a bare Books name also loads them for
            // ListAll.
            var related = new EntityRepository<Author>(new LibraryContext(store), "List:Books");
            Assert.All(related.ListAll(), a => Assert.Empty(a.Books));
            Assert.All(related.List(new SearchInput()), a => Assert.Single(a.Books));
            Assert.All(new EntityRepository<Author>(new LibraryContext(store), "Books").ListAll(), a => Assert.Single(a.Books));

            var context = new LibraryContext(store);
            // The third argument turns off tracking, so the context tracks none of the returned
            // authors.
            var untracked = new EntityRepository<Author>(context, "", true).ListAll();
            Assert.All(untracked, a => Assert.Equal(EntityState.Detached, context.Entry(a).State));
        }

        [Fact]
        public void MethodsCalledByName()
        {
            Seed(3);
            var repository = new EntityRepository<Author>(new LibraryContext(store), "");

            Assert.Equal(new[] { "A2" }, repository.MethodSearchList(new SearchInput { size = 1, page = 2 }, "List").Select(a => a.Name));
            Assert.Equal("A1", ((Author)repository.MethodObject(1, "Read")).Name);
            Assert.Equal(3, ((List<Author>)repository.Method("ListAll")).Count);
            // An unknown method name returns null rather than throwing.
            Assert.Null(repository.Method("NoSuchMethod"));
        }
    }
}
