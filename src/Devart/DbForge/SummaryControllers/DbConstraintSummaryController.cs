/*
 * Builds five-column summary rows for constraints: the object, its image, its name, a unique flag
 * and a type label. Unique keys are labelled primary or unique, foreign keys are described before
 * their values are read, and check constraints get only a label. Primary keys get a fixed icon
 * index, and all other constraints use the base icon.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Drawing;

using Devart.Shell;
using Devart.DbForge.DbObjects;
using Devart.DbForge.Resources;

namespace Devart.DbForge.SummaryControllers
{
    public abstract class DbConstraintSummaryController : DbObjectSummaryController
    {
       public override object[] GetDataRow(ISummaryObject summaryObject)
       {
           IDbObject dbObject = summaryObject as IDbObject;

           // These defaults remain for constraint kinds that match none of the cases below.
           object strType = string.Empty;
           object isUnique = false;

           DbUniqueKey dbConstraint = summaryObject as DbUniqueKey;
           if (dbConstraint != null)
           {
               if (dbConstraint.IsPrimary)
                   strType = GlossaryRes.PrimaryKey;
               else
                   strType = GlossaryRes.UniqueKey;

               isUnique = dbConstraint.Unique;
           }
           else
           {
               DbForeignKey dbForeignKey = summaryObject as DbForeignKey;
               if (dbForeignKey != null)
               {
                   // Foreign-key cells start as DBNull, so a DbException or NotExistedException
                   // during Describe leaves them blank instead of showing a label and flag.
                   strType = DBNull.Value;
                   isUnique = DBNull.Value;

                   try
                   {
                       dbForeignKey.Describe(false, null);
                       strType = GlossaryRes.ForeignKey;
                       isUnique = dbForeignKey.Unique;
                   }
                   catch (DbException)
                   {
                   }
                   catch (DbObjects.NotExistedException)
                   {
                   }
               }
               else if (summaryObject is DbCheckConstraint)
               {
                   strType = GlossaryRes.CheckConstraint;
               }
           }
           // Value order matches GetPropertySchema: object, image, name, unique and type.
           return new ArrayList(new object[] { dbObject, this.GetImage(summaryObject), dbObject.Name, isUnique, strType }).ToArray();
        }

        public override int GetIconIndex(ISummaryObject summaryObject)
        {
            DbUniqueKey dbConstraint = summaryObject as DbUniqueKey;

            if (dbConstraint != null && dbConstraint.IsPrimary)
                return 1014;

            return base.GetIconIndex(summaryObject);
        }

        public override IList<SummaryPropertyColumn> GetPropertySchema(ISummaryObject summaryObject)
        {
            return new SummaryPropertyColumn[]
                {
                    new SummaryPropertyColumn("SummaryObject",  typeof(ISummaryObject)),
                    new SummaryPropertyColumn(null, typeof(Image), 16),
                    new SummaryPropertyColumn(GlossaryRes.Name, typeof(string), 100),
                    new SummaryPropertyColumn(GlossaryRes.Unique, typeof(bool), 70),
                    new SummaryPropertyColumn(GlossaryRes.Type, typeof(string), 100)
               };
        }
    }
}
