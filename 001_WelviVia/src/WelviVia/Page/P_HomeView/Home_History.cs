/*
 * Presents edit history as a fixed four-node category tree with ids "0" to "3": last edit, within
 * a week, within a month and all. It fills m_Models from DBHistory for the chosen id. The selected
 * id is stored in the HOME section under MODELS_HISTORY, and the constructor reads it back, so the
 * last choice is marked in the tree and used for the first model load. RefreshTree rebuilds the
 * tree before it reloads, so the IsSelected flags follow the current id.
 */
using System;
using System.Collections.Generic;
using System.Text;
using WelviVia.gl;
using PelriRio.Utils;
using WelviVia.cloud;
using PelriRio.Bean;
using WelviVia.db;

namespace WelviVia.Page.P_HomeView
{
    /// <summary>
    /// 编辑历史
    /// </summary>
    class Home_History : Home_Base
    {
        static Home_History m_instance;
        private string m_curCategory;
        public static Home_History GetInstance()
        {
            if (m_instance == null)
            {
                m_instance = new Home_History();

            }
            return m_instance;
        }

        public Home_History() : base()
        {
            // Defaults to "0", the last-edit node, when no setting has been stored yet.
            m_curCategory = IMJini.GetInstance().GetString("HOME", "MODELS_HISTORY", "0");
            LoadTree(false);
            LoadInitModels();
        }

        public override void LoadTree(bool bFresh = false)
        {
            // Once the tree is loaded it is rebuilt only when bFresh is true, so plain calls keep
            // the selection flags from the earlier build.
            if (m_Loaded && !bFresh)
                return;
            m_Tree = new List<ModelCategory>();

            ModelCategory mc = null;
            mc = new ModelCategory
            {
                Name = LangUse.Get("T_LASTEDIT"),
                Type = ModelCategoryType.T_HISTORY,
                Cid = "0",
                IsSelected = "0".Equals(m_curCategory)
            };
            m_Tree.Add(mc);
            mc = new ModelCategory
            {
                Name = LangUse.Get("T_INWEEK"),
                Type = ModelCategoryType.T_HISTORY,
                Cid = "1",
                IsSelected = "1".Equals(m_curCategory)
            };
            m_Tree.Add(mc);
            mc = new ModelCategory
            {
                Name = LangUse.Get("T_INMONTH"),
                Type = ModelCategoryType.T_HISTORY,
                Cid = "2",
                IsSelected = "2".Equals(m_curCategory)
            };
            m_Tree.Add(mc);
            mc = new ModelCategory
            {
                Name = LangUse.Get("T_ALL"),
                Type = ModelCategoryType.T_HISTORY,
                Cid = "3",
                IsSelected = "3".Equals(m_curCategory)
            };
            m_Tree.Add(mc);
            m_Loaded = true;
        }

        public override void RefreshTree()
        {
            LoadTree(true);
            LoadModels(m_curCategory,"");
        }

        public void LoadInitModels()
        {
            LoadModels(m_curCategory,"");
        }

        public override void LoadModels(string cid, string name)
        {
            // ReloadHis refreshes DBHistory.m_models for the given id. The entries are then added
            // one by one, so m_Models is a separate list holding the same BeanFile objects.
            DBHistory.ReloadHis(cid);
            m_Models.Clear();
            foreach (BeanFile bf in DBHistory.m_models)
            {

                m_Models.Add(bf);
            }

            // A null cid leaves the stored category untouched, and an unchanged cid skips the
            // settings write.
            if (cid != null && !cid.Equals(m_curCategory))
            {
                m_curCategory = cid;
                IMJini.GetInstance().PutString("HOME", "MODELS_HISTORY", m_curCategory).Commit();
            }
        }

        public object Get0()
        {
            // Returns the first node, the last-edit category, which the constructor's LoadTree
            // call has already built.
            return m_Tree[0];
        }
    }
}
