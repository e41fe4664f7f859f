/*
 * Changes how the Windows Forms designer writes a component into generated code. Deserialization,
 * and the first pass of serialization, go to the serializer the manager returns for Component.
 * Serialization then appends statements for each property whose declared type is exactly
 * OBDELIXLocalizedList: an assignment of a new list, then one Add(key, value) call per entry whose
 * text is not blank.
 */
using System;
using System.Reflection;
using System.CodeDom;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;

namespace ObroVik.SmartTag
{
  internal class OBDELIXLocalizedStringsCodeDomSerializer : CodeDomSerializer
  {
    public override Object Deserialize(IDesignerSerializationManager manager, Object codeObject)
    {
      return GetBaseSerializer(manager).Deserialize(manager, codeObject);
    }
    private CodeDomSerializer GetBaseSerializer(IDesignerSerializationManager manager)
    {
      return (CodeDomSerializer)manager.GetSerializer(typeof(Component), typeof(CodeDomSerializer));
    }
    public override Object Serialize(IDesignerSerializationManager manager,Object value)
    {
      object obj = this.GetBaseSerializer(manager).Serialize(manager, value);
      // When the base result is not a statement collection, it is returned as is and no list
      // statements are added.
      CodeStatementCollection statements = obj as CodeStatementCollection;
      if (statements != null)
      {
        string componentName = manager.GetName(value);
        IDesignerHost host = manager.GetService(typeof(IDesignerHost)) as IDesignerHost;

        PropertyDescriptorCollection col = TypeDescriptor.GetProperties(value);
        for (int i = 0; i < col.Count; i++)
        {
          PropertyDescriptor p = col[i];
          if (p.PropertyType.Equals(typeof(OBDELIXLocalizedList)))
          {
            OBDELIXLocalizedList m = p.GetValue(value) as OBDELIXLocalizedList;
            if (m != null) 
            {
              CodePropertyReferenceExpression prop;
              // The root component is reached as this.Prop. Any other component is reached as
              // this.name.Prop, where name is the name the manager gives the component.
              if (host.RootComponent.Equals(value))
              {
                prop = new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), p.Name);     
              }
              else
              {
                prop = new CodePropertyReferenceExpression(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), componentName), p.Name);
              }
              
              // The new-list assignment is written for every non-null list, even an empty one, so
              // the generated code replaces the list before any Add call.
              statements.Add(new CodeAssignStatement(prop, new CodeObjectCreateExpression(typeof(OBDELIXLocalizedList)))); 
              
              for (int j = 0; j< m.Keys.Count; j++)
              {
                string text = m[m.GetKey(j)];  
                if (text != null)
                {
                  // Trimming only decides whether a call is written. For "  Hi " the generated
                  // call is Add(key, "  Hi "), spaces kept, because the Add argument reads the
                  // entry from the list again. For null or "   " no call is written.
                  text = text.Trim();
                  if (!text.Equals(String.Empty))
                  {
                    CodeMethodInvokeExpression invoke = new CodeMethodInvokeExpression(prop, "Add");
                    invoke.Parameters.Add(SerializeToExpression(manager, m.GetKey(j)));
                    invoke.Parameters.Add(SerializeToExpression(manager, m[m.GetKey(j)]));
                    statements.Add(invoke);
                  }
                }
              }
            }
          }
        }
      }
      return obj;
    }
  }
}
