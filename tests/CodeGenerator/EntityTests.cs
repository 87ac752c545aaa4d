/*
 * Tests the main form presenter's handling of entities and their properties on a TestMainForm.
 * Adding, renaming and deleting keep entities in name order and move the selection. Clashing names
 * are renamed or merged, ignoring case. Guessing a type from a property name stops at the CSV
 * library's licence check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TortaliaSoftware.NetCodeGenerator.Logic;
using TortaliaSoftware.NetCodeGenerator.Logic.Models;
using Xunit;

namespace Tests.CodeGenerator
{
    public class EntityTests : CodeGeneratorTestBase
    {
        [Fact]
        public void EntitiesAreAddedRenamedAndDeletedInNameOrder()
        {
            using (var form = new TestMainForm())
            {
                form.Presenter.AddEntity("Product", true);
                form.Presenter.AddEntity("Customer", true);
                // Adding a name that already exists returns the existing entity, first in name
                // order, and records one warning instead of adding a second.
                Assert.Same(form.Entities[0], form.Presenter.AddEntity("Customer", true));
                Assert.Equal("A table with that name already exists", form.Warnings.Single());

                // Renaming re-sorts the list, Article before Customer, and selects the renamed
                // entity.
                form.Presenter.RenameEntity("Product", "Article");
                Assert.Equal(new[] { "Article", "Customer" }, form.Entities.Select(o => o.Name));
                Assert.Equal("Article", form.SelectedEntity.Name);

                // After a delete the remaining entity is selected and the form is marked as
                // changed.
                form.Presenter.DeleteEntity("Article");
                Assert.Equal("Customer", form.Entities.Single().Name);
                Assert.Equal("Customer", form.SelectedEntity.Name);
                Assert.True(form.IsDirty);
            }
        }

        [Fact]
        public void DuplicatePropertyNamesGetANumber()
        {
            using (var form = new TestMainForm())
            {
                var entity = form.Presenter.AddEntity("Order", false);
                entity.Properties.AddRange(new[] { new CodeGenProp { Name = "Id" }, new CodeGenProp { Name = "id" }, new CodeGenProp { Name = "Line1" }, new CodeGenProp { Name = "line1" } });

                // Names clash ignoring case: id becomes id1 and line1 becomes line2, not line11.
                // Each rename adds one warning, two in all.
                form.Presenter.PreventDuplicateColumns(entity);

                Assert.Equal(new[] { "Id", "id1", "Line1", "line2" }, entity.Properties.Select(o => o.Name));
                Assert.Equal(2, form.Warnings.Count);
            }
        }

        [Fact]
        public void CombiningAddsNewEntitiesAndOnlyTheMissingProperties()
        {
            using (var form = new TestMainForm())
            {
                var existing = new List<CodeGenEntity> { new CodeGenEntity { Name = "Order", Properties = { new CodeGenProp { Name = "Id", DataType = DataType.Guid } } } };
                var added = new List<CodeGenEntity>
                {
                    new CodeGenEntity { Name = "ORDER", Properties = { new CodeGenProp { Name = "ID", DataType = DataType.Int32 }, new CodeGenProp { Name = "Total" } } },
                    new CodeGenEntity { Name = "Customer" }
                };

                // ORDER matches Order ignoring case, so it merges: the existing name and Id with
                // its Guid type stay, and only Total is added. Customer is new, and the result is
                // sorted by name.
                var combined = form.Presenter.CombineEntities(existing, added);

                Assert.Equal(new[] { "Customer", "Order" }, combined.Select(o => o.Name));
                Assert.Equal(new[] { "Id", "Total" }, combined[1].Properties.Select(o => o.Name));
                Assert.Equal(DataType.Guid, combined[1].Properties[0].DataType);
            }
        }

        [Fact]
        public void KeywordGuessesStopAtTheCsvLibrarysLicence()
        {
            // The keyword list is read and written with the program's placeholder CSV Reports
            // key, which the licence check refuses; typed properties never need the list
            using (var form = new TestMainForm())
            {
                var entity = form.Presenter.AddEntity("Invoice", false);
                entity.Properties.Add(new CodeGenProp { Name = "Total", DataType = DataType.Decimal });
                entity.Properties.Add(new CodeGenProp { Name = "Phone", DataType = DataType.String });
                entity.Properties.Add(new CodeGenProp { Name = "LineQuantity" });

                // Property 0 already has a type, so this call does not throw and ControlType is
                // left null.
                form.Presenter.SetDataTypeBasedOnPropertyName(0);
                Assert.Null(entity.Properties[0].ControlType);

                // An untyped property needs the keyword list, so the licence error comes out here,
                // and the failed guess leaves its DataType null.
                Assert.Contains("CSV Reports is invalid", Assert.ThrowsAny<Exception>(() => form.Presenter.SetDataTypeBasedOnPropertyName(2)).Message);
                Assert.Contains("CSV Reports is invalid", Assert.ThrowsAny<Exception>(() => form.Presenter.GetKeywordStrings()).Message);
                Assert.Null(entity.Properties[2].DataType);
            }
        }
    }
}
